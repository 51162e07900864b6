/*
 * Shows the progress of the tile claim currently held in the actions state. It lists the total
 * peasants committed against the requirement, then one row per commitment sorted largest first,
 * then the time the claim stays active. Nothing is shown while no claim exists. The constructor
 * builds the content once through Recreate, so later changes appear only after another Recreate.
 */
using System.Linq;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Panel = BelroTo.Sdk.Gui.Panel;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GUI.Actions
{
    class GuiTileClaimInfo : Panel, ITheEpicElement
    {
        private EpicActions _actions => TheEpic.Self.Actions;

        public GuiTileClaimInfo()
        {
            Dock = DockStyle.Fill;
            Anchor = AnchorStyle.All;
            Recreate();
        }

        private Control CreateContent()
        {
            var list = new TheEpicLines();
            if (_actions.TileClaiming.TileClaim == null)
                return list;
            // This sums Amount across all commitments. For example, commitments of 30 and 15
            // against a requirement of 60 display "45/60".
            int peasants = _actions.TileClaiming.CommittedPeasants.Sum(x => x.Amount);
            int peasantRequirements = _actions.TileClaiming.RequiredPeasants;

            list.Children.Add(TheEpicGuiLine.GetLine2Elements(0.5f, 0.5f,
                new TheEpicLabel("Peasants Required", false),
                new TheEpicLabel($"{peasants}/{peasantRequirements}", false)));

            // Sorted by Amount in descending order so the biggest contributor is listed first.
            // Each owner id is resolved to a player name through TheEpic.Entity, and a player with
            // two commitments gets two rows.
            foreach (var peasant in _actions.TileClaiming.CommittedPeasants.OrderByDescending(x => x.Amount).ToList())
            {
                list.Children.Add(TheEpicGuiLine.GetLine2Elements(0.5f, 0.5f,
                    new TheEpicLabel(TheEpic.Entity<EpicPlayerDto>(peasant.OwnerId).Name , false),
                    new TheEpicLabel($"{peasant.Amount} Peasants", false)));
            }

            // TheEpic.FromTurn converts ServerTurnEnds to a time value. The label prints its hour,
            // minute and second without zero padding, so 9:05:03 appears as "9:5:3".
            var remaining = TheEpic.FromTurn(_actions.TileClaiming.TileClaim.ServerTurnEnds);
            list.Children.Add(TheEpicGuiLine.GetLine2Elements(0.5f, 0.5f,
                new TheEpicLabel("Active until", false),
                new TheEpicLabel($"{remaining.Hour}:{remaining.Minute}:{remaining.Second}", false)));

            list.AutoSize(false);
            return list;
        }

        protected override void OnKeyDown(KeyCode key)
        {
            base.OnKeyDown(key);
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
            foreach (var child in Children)
            {
                foreach (var tChild in child.Children)
                {
                }
            }
        }
    }
}
