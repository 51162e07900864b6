/*
 * Base for screens hosted by the Epic GUI. It fills its parent below a 10-unit top margin and
 * makes subclasses supply Recreate and Destroy. _actions reads the shared TheEpic.Self.Actions on
 * each access.
 */
using BelroTo.Common.Master;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Agent = BelroTo.Sdk.Internals.Agent;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui
{
    internal abstract class TheEpicGuiPanel : Panel, ITheEpicElement
    {
        public abstract void Recreate();
        public abstract void Destroy();

        protected EpicActions _actions => TheEpic.Self.Actions;


        public TheEpicGuiPanel()
        {
            Margin = new Padding(0, 10, 0, 0);
            Dock = DockStyle.Fill;
        }
    }
}
