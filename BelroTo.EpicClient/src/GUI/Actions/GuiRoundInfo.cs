/*
 * Shows the game clock for the player's instance: the tick within the current turn, when the next
 * tick is due, the turn count and when the next turn is due. The last row is a button showing the
 * player's troop passphrase. All timing comes from TheEpic.Self.Data.TickInfo together with the
 * instance's TickTime and TurnTime. Recreate rebuilds the whole table, so the displayed times
 * change only when it is called again.
 */
using System;
using BelroTo.Common.Common.Helpers;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui;
using BelroTo.Sdk.Gui;
using Panel = BelroTo.Sdk.Gui.Panel;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GUI.Actions
{
    class GuiRoundInfo : Panel, ITheEpicElement
    {
        public GuiRoundInfo()
        {
            Dock = DockStyle.Fill;
            Anchor = AnchorStyle.All;
            Recreate();
        }

        private Control CreateContent()
        {
            var list = new TheEpicLines();
            var tickInfo = TheEpic.Self.Data.TickInfo;
            // Without tick info the list stays empty.
            if (tickInfo == null)
                return list;

            short turnTime = TheEpic.Self.Data.MyInstance.TurnTime;
            // The tick is 1-based within the current turn. For example, with TurnTime 12 and
            // ElapsedTicks 29, 29 % 12 + 1 = 6, shown as "6/12". TurnTime must be nonzero, since
            // the modulo throws on zero.
            int tick = tickInfo.ElapsedTicks % turnTime + 1;
            int turn = tickInfo.ElapsedTurns;

            // LastTick plus one TickTime gives the moment the next tick is expected, converted to
            // local time for display.
            var nextTick = (tickInfo.LastTick + TheEpic.Self.Data.MyInstance.TickTime).ToLocalTime();

            // A turn lasts TurnTime ticks, so its length is TickTime.Ticks × TurnTime. For
            // example, a one-hour TickTime and a TurnTime of 12 put the next turn 12 hours after
            // LastTurn.
            var nextTurn = (tickInfo.LastTurn + TimeSpan.FromTicks(TheEpic.Self.Data.MyInstance.TickTime.Ticks * TheEpic.Self.Data.MyInstance.TurnTime)).ToLocalTime();

            list.Children.Add(TheEpicGuiLine.GetLine2Elements(0.5f, 0.5f,
                new TheEpicLabel("Tick", true) { TooltipContent = $"Each day consists of 24 Ticks, once per Hour"},
                new TheEpicLabel($"{tick}/{turnTime}", false)));
            // A negative turn count is treated as a pause. The turn shows 0, and both next times
            // switch to the pause end, or to the current UTC time when there is no pause event.
            // The Tick row was already added above, so it keeps the unadjusted values.
            if (turn < 0)
            {
                turn = 0;
                nextTick = tickInfo.PauseEvent?.PauseEnd ?? DateTime.UtcNow;
                nextTurn = tickInfo.PauseEvent?.PauseEnd ?? DateTime.UtcNow;
            }

            list.Children.Add(TheEpicGuiLine.GetLine2Elements(0.5f, 0.5f,
                new TheEpicLabel("Next Tick", true) { TooltipContent = $"Once a tick ends, troops move and peasants get recruited"},
                new TheEpicLabel(nextTick)));

            list.Children.Add(TheEpicGuiLine.GetLine2Elements(0.5f, 0.5f,
                new TheEpicLabel("Turn", true) {TooltipContent = "Each day is split into 2 Turns. At the beginning of each turn, all movement points of your units get replenished." }, new TheEpicLabel($"{turn}", false)));

            list.Children.Add(TheEpicGuiLine.GetLine2Elements(0.5f, 0.5f,
                new TheEpicLabel("Next Turn", true),
                new TheEpicLabel(nextTurn)));

            // The button reads "Empty" when the passphrase is null, empty or whitespace. Its click
            // handler always returns true, and GuiMenuPassword is passed as its type argument.
            list.Children.Add(TheEpicGuiLine.GetLine2Elements(0.5f, 0.5f, new TheEpicLabel("My Passphrase", true), new TheEpicButton(string.IsNullOrWhiteSpace(TheEpic.Self.Data.MyEpicPlayer?.TroopPassPhrase)? "Empty" :TheEpic.Self.Data.MyEpicPlayer?.TroopPassPhrase, (b, o) => true, typeof(GuiMenuPassword)){TooltipContent = "Use a Passphrase to invite friends or allies to join your battles, giving them a priority spot in your Army"}));

            list.AutoSize(false);
            return list;
        }

        public void Recreate()
        {
            Destroy();
            Children.Clear();
            var content = CreateContent();
            Children.Add(content);
            AutoSize(false);
        }

        public void Destroy()
        {
        }
    }
}
