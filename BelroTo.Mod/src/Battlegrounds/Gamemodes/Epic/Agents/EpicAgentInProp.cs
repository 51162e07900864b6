/*
 * Agent subclass whose only state is a settable reference to a grid prop.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Agents
{
    internal class EpicAgentInProp : AbstractEpicAgent
    {
        public PropGridCellObject Prop { get; set; }
    }
}
