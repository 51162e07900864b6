using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using PGNapoleonics.HexUtilities.Common;
using PGNapoleonics.HexUtilities.Pathfinding;

namespace PGNapoleonics.HexUtilities {
	/// <summary>
	/// A bounded board of flat-topped hexes in columns (User.X) and rows (User.Y), stored column by column.
	/// Step costs and passability come from the derived board.
	/// </summary>
	public abstract class HexBoard<THex> : IBoard<THex> where THex : class, IHex {
		private readonly THex[] _hexes;

		protected HexBoard(Size sizeHexes, Size gridSize) {
			MapSizeHexes = sizeHexes;
			GridSize = gridSize;
			_hexes = new THex[sizeHexes.Width * sizeHexes.Height];
			RangeCutoff = FovRadius = Math.Max(sizeHexes.Width, sizeHexes.Height);
		}

		public Size GridSize { get; }
		public Size MapSizeHexes { get; }
		public int RangeCutoff { get; }
		public int FovRadius { get; set; }
		public LandmarkCollection Landmarks => null;

		/// <summary>
		/// Outline of one hex with its bounding box at the origin: width 4/3 of the column spacing
		/// GridSize.Width, height GridSize.Height; corners clockwise from the upper left.
		/// </summary>
		public GraphicsPath HexgridPath {
			get {
				float w = GridSize.Width * 4f / 3f, h = GridSize.Height;
				var path = new GraphicsPath();
				path.AddPolygon(new[] {
					new PointF(w / 4, 0), new PointF(w * 3 / 4, 0), new PointF(w, h / 2),
					new PointF(w * 3 / 4, h), new PointF(w / 4, h), new PointF(0, h / 2)
				});
				return path;
			}
		}

		/// <summary>
		/// Null for coordinates off the board.
		/// </summary>
		public THex this[HexCoords coords] => IsOnboard(coords) ? _hexes[ArrayIndex(coords)] : null;

		public bool IsOnboard(HexCoords coords) =>
			coords.User.X >= 0 && coords.User.X < MapSizeHexes.Width && coords.User.Y >= 0 && coords.User.Y < MapSizeHexes.Height;

		public int ArrayIndex(HexCoords coords) => coords.User.X * MapSizeHexes.Height + coords.User.Y;

		public void InitializeBoard(Func<HexCoords, THex> initializeHex) {
			for (int i = 0; i < _hexes.Length; i++)
				_hexes[i] = initializeHex(new HexCoords(new IntVector2D(i / MapSizeHexes.Height, i % MapSizeHexes.Height)));
		}

		public virtual int ElevationASL(int elevationLevel) => elevationLevel;

		public abstract bool IsPassable(HexCoords coords);
		public abstract int Heuristic(int range);
		/// <summary>
		/// Cost of stepping from hex through hexsideExit into its neighbour; -1 when that step can't be made.
		/// </summary>
		public abstract int DirectedStepCost(IHex hex, Hexside hexsideExit, int zoneOfControlLayer);
		public abstract int DirectedStepDefaultCost(IHex hex, Hexside hexsideExit, int zoneOfControlLayer);
	}
}
