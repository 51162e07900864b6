namespace PGNapoleonics.HexUtilities.Common {
	/// <summary>
	/// Rectangle of hex coordinates; only named as a return type of display interfaces that nothing implements.
	/// </summary>
	public class CoordsRectangle {
	}
}
