using System.Drawing;

namespace PGNapoleonics.HexUtilities {
	/// <summary>
	/// Interface for map grids with hexagonal derived cells.
	/// </summary>
	public interface IHexgrid {
		#region Methods and Properties
		///<summary>
		/// Gets the current scroll position of hexgrid display.
		/// </summary>
		Point ScrollPosition { get; }
		/// <summary>
		/// Gets size of pixels sizes allotted to hex.
		/// </summary>
		Size Size { get; }
		/// <summary>
		/// Determines the hex coordinates of the specified pixel
		/// </summary>
		/// <param name="point">Pixel to get coordinates of containing hex.</param>
		/// <param name="autoScroll">Adjusts for scrolling position of drawn hexgrid. Use <c>HexgridPanel.AutoScrollPosition</c> - current scorll position.</param>
		/// <returns>Coordinates of hex containint <c>Point point</c>.</returns>
		HexCoords GetHexCoords(Point point, Size autoScroll);
		/// <summary>
		/// Determines the the point which will be the center of the specified hex.
		/// </summary>
		/// <param name="coordsNewCenterHex">Coordinates of hex to be centered.</param>
		/// <returns>Point of center of specified hex.</returns>
		Point ScrollPositionToCenterOnHex(HexCoords coordsNewCenterHex);
		/// <summary>
		/// Provides pixel coordinates of center of hex with coordinates
		/// </summary>
		/// <param name="coordsNewULHex">Coordinates of hex to get center pixel.</param>
		/// <returns>Pixel coordinates of center of hex with coordinates <c>coordsNewULHex</c>.</returns>
		Point HexCenterPoint(HexCoords coordsNewULHex);
		#endregion
	}
}
