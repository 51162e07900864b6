/*
 * Declares two map contracts: an internal one that pairs a TerrainHexMap board with its source
 * array and a per-index tile lookup, and a public one for grid and pixel sizes, clip-rectangle
 * queries, and painting the map, highlights and units onto a System.Drawing Graphics.
 */
using System.Drawing;
using PGNapoleonics.HexUtilities;
using PGNapoleonics.HexUtilities.Common;
using BelroTo.Common.Master.Dto.EpicNew;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace BelroTo.Common.HexagonMap {
	internal interface IEpicHexagonMap<TSource> {
		TerrainHexMap<TSource> Board { get; }
		TSource[] Source { get; }
		MapGridHex Tile(int index);
	}

	public interface IMapDisplay {
		Size GridSize { get; }
		Size MapSizePixels { get; }
		string Name { get; }
		CoordsRectangle GetClipCells(PointF point, SizeF size);
		CoordsRectangle GetClipCells(RectangleF visibleClipBounds);
		void PaintHighlight(Graphics g);
		void PaintMap(Graphics g);
		void PaintUnits(Graphics g);
	}
}
