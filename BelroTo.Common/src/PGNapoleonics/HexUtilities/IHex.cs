namespace PGNapoleonics.HexUtilities {
	/// <summary>
	/// Provides the means to identify, differentiate and evaluate all terrain.
	/// </summary>
	public interface IHex {
		/// <summary>
		/// Provides complete interface for a uni-scale hexagonal map.
		/// </summary>
		IBoard<IHex> Board { get; }
		/// <summary>
		/// Coordinates of the hex in the map grid.
		/// </summary>
		HexCoords HexCoords { get; }
		/// <summary>
		/// The level of this hex used by <strong>Board.ElevationConversionTable</strong>.
		/// </summary>
		int Elevation { get; }
		/// <summary>
		/// Elevation of the terrain in meters ASL (<strong>Above Sea Level</strong>) used to calculate field of view.
		/// </summary>
		int ElevationASL { get; }
		/// <summary>
		/// Height of viewer in meters above the surface of the terrain in this Hex.
		/// </summary>
		int HeightObserver { get; }
		/// <summary>
		/// Height of contents, if any, above the terrain surface of this Hex used in 
		/// calculating visibily, i.e the height of a target.
		/// </summary>
		int HeightTarget { get; }
		/// <summary>
		/// Height of terrain in this Hex above a datum level used in calculating visibility.
		/// </summary>
		int HeightTerrain { get; }
		/// <summary>
		/// Adjusts for ground elevation change amount to entering or leaving a <strong>PlayPiece.ZoneOfControl</strong>.
		/// </summary>
		int ZoneOfControlLayer { get; set; }
		/// <summary>
		/// Gets the terrain hex in the specified direction from this terrain hex.
		/// </summary>
		/// <param name="hexside">Direction in which to move to get the neighbour hex.</param>
		/// <returns>Neighbouring terrain hex in the specified direction.</returns>
		IHex Neighbour(Hexside hexside);
	}
}
