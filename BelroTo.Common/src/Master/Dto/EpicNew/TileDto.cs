using BelroTo.Common.Master.Dto.Epic;
using BelroTo.Common.Master.Epic;

namespace BelroTo.Common.Master.Dto.EpicNew
{
    /// <summary>
    /// One hex of the campaign map.
    /// </summary>
    class TileDto : ITile
    {
        public long Id { get; set; }
        public DiscretePointDto Position { get; set; }
        /// <summary>
        /// Kingdom holding the tile; only counts when IsOwnedByKingdom is set.
        /// </summary>
        public long KingdomOwnerId { get; set; }
        //Tile can only owned by one Player "owned" tiles are invalid and have to been recalculated
        public int EpicPlayerOwnerId { get; set; }
        public TileTerrainType TerrainType { get; set; }
        public short Alt { get; set; } //  Height  
        public bool IsOwnedByKingdom { get; set; }
    }
}
