/*
 * Fills on-screen debug panels with live state of a bow-combat agent and of the nearest other
 * living player or bot. Init shows the panels on a non-dedicated game when Debug is set.
 * OnUpdateSpecificCombat is then called with a combat object and writes labeled values into
 * numbered rows of info and info4, refreshing each panel after writing. Each panel is gated by its
 * own Disabled flag, which comes from Debug when the static fields are created.
 */
using System;
using System.IO;
using System.Linq;
using BelroTo.Common.Common;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Newtonsoft.Json;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat
{
    static class BowCombatDebug
    {
        public static bool DebugWeaponPos = false;
        public static bool Debug=false;
        /// <summary>
        /// Static field initializers run in textual order, so Debug is already assigned when these
        /// panels are built; later changes to Debug do not alter the value already passed in.
        /// </summary>
        public static DebugInformation info = new DebugInformation(GuiHorizontalAlignment.Right, GuiVerticalAlignment.Top, !Debug);
        private static DebugInformation info2= new DebugInformation(GuiHorizontalAlignment.Left, GuiVerticalAlignment.Top, !Debug);
        public static DebugInformation info3 = new DebugInformation(GuiHorizontalAlignment.Right, GuiVerticalAlignment.Bottom, !Debug);
        private static readonly DebugInformation info4 = new DebugInformation(GuiHorizontalAlignment.Left, GuiVerticalAlignment.Top, !Debug);

        public static void Init()
        {
            // On a dedicated server Init returns before showing any panel, even with Debug set.
            if (Sdk.Internals.Game.IsDedicatedServer)
                return;
            if (Debug)
            {
                info.ShowPanel();
                info4.ShowPanel();
            }
        }
        public static void OnUpdateSpecificCombat(BowAgentCombat combat)
        {
            // Rows are addressed by the second argument to Set. Row 24 is written twice when
            // weapon debugging is on, and the weapon position text is the later write.
            if (!info.Disabled)
            {
                info.Set(Engine.Time, -2);
                info.Set(combat.Agent.Id, -1);
                info.Set(combat.Action,1);
                info.Set(combat.Angle,2);
                // Adds the numeric values of the intended action and intended angle and shows the
                // sum as a CombatAction value.
                info.Set((CombatAction)((int)combat.IntendedAction+combat.IntendedAngle),3);
                // Channels 0 and 1 show the cleaned action path, progress to four decimals and
                // speed to two.
                info.Set("c0 "+ Helper.CleanPath(combat.Agent.GetAction(0)) + " \t " + combat.Agent.GetActionProgress(0).ToString("F4") + " " + combat.Agent.GetActionSpeed(0).ToString("F2"),15);
                info.Set("c1 " + Helper.CleanPath(combat.Agent.GetAction(1))+ " \t " + combat.Agent.GetActionProgress(1).ToString("F4") + " " + combat.Agent.GetActionSpeed(1).ToString("F2"),17);
                info.Set("IA "+ combat.Agent.Get<HumanAgentData>().Combat.IntendedAction,18);
                info.Set("Speed: "+ (combat.Agent.Velocity.Length()), 19);
                // Velocity is turned into the agent's local frame, where these labels read Y as
                // forward and X as right.
                info.Set("Speed forward " + (combat.Agent.Position.Rotation.Local(combat.Agent.Velocity).Y), 20);
                info.Set("Speed right " + (combat.Agent.Position.Rotation.Local(combat.Agent.Velocity).X), 21);
                info.Set("Turn angle: " + (GeomHelper.Get2DAngleDifferenceInDegrees(combat.Agent.Get<HumanAgentData>().Forward.XY, combat.Agent.Position.Forward.XY)), 22);
                info.Set("Movement action: "+combat.Agent.Get<HumanAgentData>().MovementAction, 23);

                if (DebugWeaponPos)
                {
                    var agent = combat.Agent;

                    info.Set("Weapon position:", 24);
                    var weaponPosition = CombatHelper.GetWeaponPosition(agent);


                    // Pressing U writes the channel-1 animation path and the serialized weapon
                    // transform to the log once per click.
                    if (InputHandler.KeyClicked(KeyCode.U))
                    {
                        string text = "Anim: " + combat.Agent.GetAction(1).Path + ", Transform : " + JsonConvert.SerializeObject(weaponPosition);
                        // Braces in the JSON are doubled, which is how composite formatting writes
                        // a literal brace.
                        Engine.Log(LogType.Trace, text.Replace("{", "{{").Replace("}", "}}"));
                    }

                    info.Set("Weapon pos: " + weaponPosition.Translation, 24);
                }

                info.Refresh();

            }

            if (!info4.Disabled)
            {
                // Picks the closest valid, living agent that has a player or bot player data,
                // excluding the local player's own agent, ranked by distance to that agent; the
                // result is null when none qualifies.
                var otherBeHimKind = World.Agents.Where(x => x.Valid && (x.Player != null || (x.GetPlayerData<PlayerData>() != null && x.GetPlayerData<PlayerData>().IsBot)) && x != Network.MyPlayer.Agent && x.IsAlive).OrderBy(p => (p.Position.Translation - Network.MyPlayer.Agent.Position.Translation).Length()).FirstOrDefault();
                if (otherBeHimKind != null)
                {
                    info4.Set(otherBeHimKind.GetPlayerData<PlayerData>().Name, 0);
                    info4.Set("c0 " + Helper.CleanPath(otherBeHimKind.GetAction(0)) + " \t " + otherBeHimKind.GetActionProgress(0) + " " + combat.Agent.GetActionSpeed(0).ToString("F2"), 1);
                    info4.Set("c1 " + Helper.CleanPath(otherBeHimKind.GetAction(1)) + " \t " + otherBeHimKind.GetActionProgress(1) + " " + combat.Agent.GetActionSpeed(1).ToString("F2"), 3);
                    info4.Set("Speed: " + (otherBeHimKind.Velocity.Length()), 4);
                    info4.Set("Speed forward " + (otherBeHimKind.Position.Rotation.Local(otherBeHimKind.Velocity).Y), 5);
                    info4.Set("Speed right " + (otherBeHimKind.Position.Rotation.Local(otherBeHimKind.Velocity).X), 6);
                    // Angles between each agent's facing and the direction to the other agent, in
                    // degrees.
                    info4.Set("Angle towards him: " + (GeomHelper.GetAngleDifferenceInDegrees(combat.Agent.Position.Forward, (otherBeHimKind.Position.Translation - combat.Agent.Position.Translation).Normalize())), 7);
                    info4.Set("Angle towards you: " + (GeomHelper.GetAngleDifferenceInDegrees(otherBeHimKind.Position.Forward, (combat.Agent.Position.Translation - otherBeHimKind.Position.Translation).Normalize())), 8);

                    info4.Refresh();
                }
            }
        }
    }
}
