/*
 * EpicSettlement holds a settlement's plain state. The event executors read and update its owner,
 * its ownership record and its InFaction flag.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction.WallTool;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities
{
    internal class EpicSettlement
    {
        public long Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The capture executor changes this together with Ownership.Player, so keep both in step
        /// when assigning either.
        /// </summary>
        public EpicPlayer Owner { get; set; }
        public EpicOwnership Ownership { get; set; }
        public WallDraft WallDraft { get; set; }
        public PropGridCellObject BaseProp { get; set; }
        public bool InFaction { get; set; }                
    }
}
