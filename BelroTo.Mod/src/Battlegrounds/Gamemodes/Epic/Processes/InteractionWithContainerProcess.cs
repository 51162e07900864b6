/*
 * Links a character, the grid prop it interacts with and that prop's internal container; Container
 * is an alias for EpicInternalContainer. Unlike the process classes it has no base type and no end
 * time.
 */
using Container = BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Containers.EpicInternalContainer;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes
{
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Containers;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;

    class InteractionWithContainerProcess
    {
        public Container Container { get; set; }

        public EpicCharacter Character { get; set; }

        public PropGridCellObject Prop { get; set; }
    }
}
