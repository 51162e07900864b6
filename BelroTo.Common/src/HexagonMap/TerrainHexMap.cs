using System;
using System.Drawing;
using BelroTo.Common.Common.Helpers;
using BelroTo.Common.Master.Dto.Epic;
using BelroTo.Common.Master.Dto.EpicNew;
using PGNapoleonics.HexUtilities;
using PGNapoleonics.HexUtilities.Common;

namespace BelroTo.Common.HexagonMap
{
    /// <summary>
    /// Board of an Epic map of width x height tiles. Epic points hold the column in X and the row in
    /// Y; in pixels Epic X runs along a row and Epic Y across the rows, so the board's hex columns
    /// are the Epic rows. Even rows sit half a tile further along X.
    /// </summary>
    internal class TerrainHexMap<TSource> : HexBoard<MapGridHex>
    {
        /// <summary>
        /// Added to the cost of entering a hex held by another zone of control; callers take a
        /// cost above 200 as a step that ends the turn.
        /// </summary>
        public const int ZoneOfControlTax = 200;

        public TerrainHexMap(int width, int height, int tileSize)
            : base(new Size(height, width), new Size(tileSize, tileSize))
        {
        }

        public IEpicHexagonMap<TSource> Parent { get; set; }

        public int ArrayIndex(DiscretePointDto coords) => ArrayIndex(Convert((CubeCoordinates)coords));

        public int ArrayIndex(CubeCoordinates coords) => ArrayIndex(Convert(coords));

        public DiscretePointDto ArrayCoordinates(int index) =>
            new DiscretePointDto(index % MapSizeHexes.Height, index / MapSizeHexes.Height);

        public DiscretePointDto Convert(HexCoords coords) => coords.Epic;

        public HexCoords Convert(CubeCoordinates coords) => new HexCoords(coords);

        /// <summary>
        /// Null for coordinates off the board.
        /// </summary>
        public MapGridHex GetHex(DiscretePointDto coords) => this[Convert((CubeCoordinates)coords)];

        /// <summary>
        /// Upper left corner of the hex's bounding box.
        /// </summary>
        public PointDto GetHexCorner(MapGridHex hex) => GetHexCorner(hex.HexCoords);

        private PointDto GetHexCorner(HexCoords coords)
        {
            IntVector2D user = coords.User;
            return new PointDto
            {
                X = user.Y * GridSize.Height + ((user.X & 1) == 0 ? GridSize.Height / 2f : 0),
                Y = user.X * GridSize.Width
            };
        }

        public PointDto GetHexCenter(MapGridHex hex) => GetHexCenter(hex.HexCoords);

        public PointDto GetHexCenter(HexCoords coords)
        {
            PointDto corner = GetHexCorner(coords);
            return new PointDto { X = corner.X + GridSize.Height / 2f, Y = corner.Y + GridSize.Width * 2f / 3f };
        }

        /// <summary>
        /// The hex holding the pixel; its coordinates may lie off the board.
        /// </summary>
        public DiscretePointDto GetHexCoords(PointDto position)
        {
            float columnWidth = GridSize.Width, height = GridSize.Height, width = columnWidth * 4f / 3f;
            int column = (int)Math.Floor(position.Y / columnWidth);

            // A hex reaches a third of a column into the next one, so the pixel is in this column's
            // hex or else in the previous column's.
            for (int c = column; ; c--)
            {
                float shift = (c & 1) == 0 ? height / 2f : 0;
                int row = (int)Math.Floor((position.X - shift) / height);
                float u = position.Y - c * columnWidth;
                float slant = width / 4 * Math.Abs(position.X - shift - row * height - height / 2) / (height / 2);
                if (u >= slant && u < width - slant || c < column)
                    return new DiscretePointDto(row, c);
            }
        }

        public override bool IsPassable(HexCoords coords) => this[coords]?.Tile.TerrainType.Walkable() ?? false;

        /// <summary>
        /// No step is cheaper than a field.
        /// </summary>
        public override int Heuristic(int range) => range * TileTerrainType.Field.SpeedPointsToPass();

        /// <summary>
        /// The terrain cost of the hex entered, taxed when another zone of control lies on it.
        /// </summary>
        public override int DirectedStepCost(IHex hex, Hexside hexsideExit, int zoneOfControlLayer)
        {
            MapGridHex target = this[hex.HexCoords.GetNeighbour(hexsideExit)];
            if (target == null || !target.Tile.TerrainType.Walkable())
                return -1;

            int cost = target.Tile.TerrainType.SpeedPointsToPass();
            return target.ZoneOfControlLayer >= 0 && target.ZoneOfControlLayer != zoneOfControlLayer ? cost + ZoneOfControlTax : cost;
        }

        /// <summary>
        /// Every passable hex at the cost of a field, with no zone of control.
        /// </summary>
        public override int DirectedStepDefaultCost(IHex hex, Hexside hexsideExit, int zoneOfControlLayer)
        {
            MapGridHex target = this[hex.HexCoords.GetNeighbour(hexsideExit)];
            return target == null || !target.Tile.TerrainType.Walkable() ? -1 : TileTerrainType.Field.SpeedPointsToPass();
        }
    }
}
