using System.Drawing;

namespace PGNapoleonics.HexUtilities {
	/// <summary>
	/// Interface for the host of a <strong>Hexgrid</strong> control.
	/// </summary>
	public interface IHexgridHost {
		#region Properties
		/// <summary> Gets the size of the client rectangle.
		/// </summary>
		Size ClientSize { get; }
		/// <summary>
		/// Provides floating point size to account for scaling.
		/// </summary>
		SizeF GridSizeF { get; }
		/// <summary>
		/// Gets size of the margined in the drawing rectangle.
		/// </summary>
		Size MapMargin { get; }
		/// <summary>
		/// Gets the scale by which actual hex pixel sizes are larger or smaller than notional hex pixel sizes.
		/// </summary>
		float MapScale { get; }
		/// <summary>
		/// Provides size of terrain map in pixels.
		/// </summary>
		Size MapSizePixels { get; }
		/// <summary>
		/// Top left hand coordinates of the drawing rectangle.
		/// </summary>
		Point ScrollPosition { get; }
		/// <summary>
		/// Flood fill rectangle encompassing visible hexes for <strong>CoordsRectangle.CalculateMap</strong> and
		/// <strong>CoordsRectangle.CalculateDelta</strong>.
		/// <seealso cref="PGNapoleonics.HexUtilities.Common.CoordsRectangle.ClearCoords"/> 
		/// </summary>
		Common.CoordsRectangle VisibleRectangle { get; }
		#endregion
	}
}
