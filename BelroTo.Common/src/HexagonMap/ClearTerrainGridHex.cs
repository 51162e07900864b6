/*
 * Grid hex for clear terrain that passes the map's board, coordinates and tile to MapGridHex, then
 * sets Board again.
 */
using BelroTo.Common.HexagonMap;
using BelroTo.Common.Master.Dto.EpicNew;
using PGNapoleonics.HexUtilities;

namespace BelroTo.Common.HexagonMap
{
    class ClearTerrainGridHex : MapGridHex
    {
        public ClearTerrainGridHex(EpicHexagonMap map, HexCoords hexCoords, TileDto tile)
            : base(map.Board, hexCoords, tile)
        {
            Board = map.Board;
        }
    }
}
