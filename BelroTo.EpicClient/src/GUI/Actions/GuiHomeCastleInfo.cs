/*
 * Shows the player's home castle from the shared actions state as a two-row table: its kingdom and
 * a population-per-tick figure. Recreate clears the panel's children and rebuilds them through
 * CreateContent, and the constructor runs it once.
 */
using Newtonsoft.Json;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Panel = BelroTo.Sdk.Gui.Panel;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GUI.Actions
{
    class GuiHomeCastleInfo : Panel, ITheEpicElement
    {
        private EpicActions _actions => TheEpic.Self.Actions;

        public GuiHomeCastleInfo()
        {
            Dock = DockStyle.Fill;
            Anchor = AnchorStyle.All;
            Recreate();
        }

        private Control CreateContent()
        {
            var list = new TheEpicLines();
            var castleInfo = _actions.Castles.HomeCastle;
            // Without a home castle the returned list is empty.
            if (castleInfo == null)
                return list;

            // The kingdom id is resolved to its record so that the kingdom's name can be shown.
            var kingdom = TheEpic.Entity<KingdomDto>(castleInfo.KingdomId);

            // Rows here give the caption 0.7 of the width and the value 0.3, wider captions than
            // the 0.4/0.6 split in GuiCastleInfo.
            list.Children.Add(TheEpicGuiLine.GetLine2Elements(0.7f, 0.3f, new TheEpicLabel("Kingdom", true), new TheEpicLabel(kingdom.Name, false)));

            // The value shown is the fixed number 1, not a field read from the castle.
            list.Children.Add(TheEpicGuiLine.GetLine2Elements(0.7f, 0.3f, new TheEpicLabel("Population per Tick", true), new TheEpicLabel(1.ToString(), false)));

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
            foreach (var child in Children)
            {
                foreach (var tChild in child.Children)
                {
                }
            }
        }
    }
}
