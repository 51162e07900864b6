/*
 * A field hex on the epic map: it is built like any EpicMapGridHex, and its constructor sets the
 * wrapped TileDto's terrain type to Field, overwriting the value it held.
 */
using BelroTo.Common.HexagonMap;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GameEntities;
using BelroTo.Sdk.Internals;
using PGNapoleonics.HexUtilities;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map.Tiles
{
    internal class TileField : EpicMapGridHex
    {
        #region Constructors

        public TileField(HexBoard<MapGridHex> board, HexCoords hexCoords, TileDto tile) : base(board, hexCoords, tile)
        {
            tile.TerrainType = TileTerrainType.Field;
        }

        #endregion
    }
}
