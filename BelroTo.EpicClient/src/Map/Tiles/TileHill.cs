/*
 * A hill hex on the epic map whose constructor sets Hill as the terrain type of the TileDto it
 * wraps; all other behavior comes from EpicMapGridHex.
 */
using BelroTo.Common.HexagonMap;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GameEntities;
using PGNapoleonics.HexUtilities;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map.Tiles
{
    internal class TileHill : EpicMapGridHex
    {
        #region Constructors

        public TileHill(HexBoard<MapGridHex> board, HexCoords hexCoords, TileDto tile) : base(board, hexCoords, tile)
        {
            tile.TerrainType = TileTerrainType.Hill;
        }

        #endregion
    }
}
