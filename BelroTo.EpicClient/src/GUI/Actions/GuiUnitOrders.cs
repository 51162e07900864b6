/*
 * Offers the order buttons for the current unit selection: a row with Move, Stop and Charge, then
 * a row with Claim Area and Castle for peasants. Each button is bound to a handler read from
 * _actions.UnitSelection at the moment the content is built. Recreate clears the children and
 * builds both rows anew, and the constructor calls it once. If the selection object is replaced,
 * the buttons keep the old handlers until Recreate runs again.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Panel = BelroTo.Sdk.Gui.Panel;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GUI.Actions
{
    class GuiUnitOrders : Panel, ITheEpicElement
    {
        /// <summary>
        /// Read through TheEpic.Self on every access, so each rebuild picks up the current
        /// UnitSelection.
        /// </summary>
        private EpicActions _actions => TheEpic.Self.Actions;

        public GuiUnitOrders()
        {
            Dock = DockStyle.Fill;
            Anchor = AnchorStyle.All;
            Recreate();
        }
        private Control CreateContent()
        {
            var list = new TheEpicLines();

            // The width array holds one entry per button, in the same order as the buttons that
            // follow.
            list.Children.Add(TheEpicGuiLine.GetLineElements(new[]{ 0.5f, 0.5f, 0.5f},
                new TheEpicButton("Move", _actions.UnitSelection.MoveOrder) { TooltipContent = $"Move your units to a different position. They move one tile per tick, and use up Movement Points when entering a Tile"},
                new TheEpicButton("Stop", _actions.UnitSelection.StopOrder){TooltipContent = "Order your units to halt"},
                new TheEpicButton("Charge", _actions.UnitSelection.ChargeOrder){TooltipContent = "Charge and attack an enemy, if one is in range. This uses up all movement points and ends your turn, but move more than one tile. "}));

            // The second row uses the two-element helper with an even 0.5/0.5 split.
            list.Children.Add(TheEpicGuiLine.GetLine2Elements(0.5f, 0.5f,
                new TheEpicButton("Claim Area", _actions.UnitSelection.PeasantConvertOrder){TooltipContent = "Claim Area for your Kingdom. This uses up Peasants, but gives your Kingdom a higher income, and you a better influence. "},
                new TheEpicButton("Castle", _actions.UnitSelection.PeasantCastleOrder){TooltipContent = "Order your peasants to construct a new castle. Once they arrive at an area, they will construct an outpost, and allies can bring in more Peasants. The more castles your Kingdom owns, the more Peasants are required. The person committing most peasants will be in control of the castle. "}));


            list.AutoSize(false);
            return list;
        }

        protected override void OnKeyDown(KeyCode key)
        {

        }

        public void Recreate()
        {
            // Children are cleared before the new list is added, so after each call the panel
            // holds exactly one content list.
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
