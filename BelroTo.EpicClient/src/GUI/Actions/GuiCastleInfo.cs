/*
 * Fills its area with a two-column table about the castle currently held in the shared actions
 * state: its name, kingdom, owner and committed workforce. The constructor calls Recreate, which
 * clears the children and adds the list built by CreateContent. The panel therefore shows a
 * snapshot taken at construction or at the last Recreate call. Before building any labels,
 * CreateContent looks up the owner and kingdom ids through TheEpic.Entity.
 */
using BelroTo.Common.Common.Helpers;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map;
using BelroTo.Sdk.Gui;
using Panel = BelroTo.Sdk.Gui.Panel;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GUI.Actions
{
    class GuiCastleInfo : Panel, ITheEpicElement
    {
        /// <summary>
        /// Read through TheEpic.Self on every access, so each rebuild sees whichever Castles state
        /// is current at that moment.
        /// </summary>
        private EpicActions _actions => TheEpic.Self.Actions;

        public GuiCastleInfo()
        {
            Dock = DockStyle.Fill;
            Anchor = AnchorStyle.All;
            Recreate();
        }

        private Control CreateContent()
        {
            var list = new TheEpicLines();
            var castleInfo = _actions.Castles.Castle;
            // With no castle set, the empty list is returned and the panel shows no rows.
            if (castleInfo == null)
                return list;

            var owner = TheEpic.Entity<EpicPlayerDto>(castleInfo.OwnerId);
            var kingdom = TheEpic.Entity<KingdomDto>(castleInfo.KingdomId);

            // Each row gives 0.4 of the width to the caption and 0.6 to the value.
            list.Children.Add(TheEpicGuiLine.GetLine2Elements(0.4f, 0.6f, new TheEpicLabel("Name", true), new TheEpicLabel(castleInfo.Name.ToString(), false)));

            list.Children.Add(TheEpicGuiLine.GetLine2Elements(0.4f, 0.6f, new TheEpicLabel("Kingdom", true), new TheEpicLabel(kingdom.Name, false)));

            list.Children.Add(TheEpicGuiLine.GetLine2Elements(0.4f, 0.6f, new TheEpicLabel("Owner", true), new TheEpicLabel(owner.Name, false)));

            list.Children.Add(TheEpicGuiLine.GetLine2Elements(0.4f, 0.6f, new TheEpicLabel("Workforce", true), new TheEpicLabel(castleInfo.CommittedPeasants.ToString(), false)));

            list.AutoSize(false);
            return list;
        }

        public void Recreate()
        {
            Destroy();
            // Children are cleared before the new list is added, so repeated calls replace the
            // table rather than stacking copies.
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
