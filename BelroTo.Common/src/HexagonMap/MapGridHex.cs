using BelroTo.Common.Common.Helpers;
using BelroTo.Common.Master.Dto.Epic;
using BelroTo.Common.Master.Dto.EpicNew;
using PGNapoleonics.HexUtilities;

namespace BelroTo.Common.HexagonMap
{
    /// <summary>
    /// A hex of the board with the tile it stands for.
    /// </summary>
    internal class MapGridHex : IHex
    {
        public MapGridHex(HexBoard<MapGridHex> board, HexCoords hexCoords, TileDto tile)
        {
            Board = board;
            HexCoords = hexCoords;
            Tile = tile;
            ArrayId = board.ArrayIndex(hexCoords);
        }

        public HexBoard<MapGridHex> Board { get; set; }

        IBoard<IHex> IHex.Board => Board;

        public HexCoords HexCoords { get; }

        public DiscretePointDto EpicCoords => HexCoords.Epic;

        /// <summary>
        /// Index of the hex in the board's arrays.
        /// </summary>
        public int ArrayId { get; set; }

        public TileDto Tile { get; }

        /// <summary>
        /// -1 while no zone of control lies on the hex.
        /// </summary>
        public int ZoneOfControlLayer { get; set; } = -1;

        public int Elevation => Tile.Alt;

        public int ElevationASL => Board.ElevationASL(Elevation);

        public int HeightObserver => 0;

        public int HeightTarget => 0;

        public int HeightTerrain => Tile.TerrainType.TerrainHeight();

        public IHex Neighbour(Hexside hexside) => Board[HexCoords.GetNeighbour(hexside)];
    }
}
