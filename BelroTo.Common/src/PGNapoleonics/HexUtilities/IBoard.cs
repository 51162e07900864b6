using System.Drawing;
using PGNapoleonics.HexUtilities.Pathfinding;
using PGNapoleonics.HexUtilities.ShadowCasting;

namespace PGNapoleonics.HexUtilities {
	/// <summary>
	/// Provides the complete interface for a bounded hexagonal map with shortest path and field of view calculations.
	/// </summary>
	/// <typeparam name="THex">Type of <strong>Hex</strong> storage in board.</typeparam>
	/// <seealso cref="PGNapoleonics.HexUtilities.Pathfinding.IDirectedNavigableBoard"/>
	/// <seealso cref="PGNapoleonics.HexUtilities.ShadowCasting.IFovBoard{THex}"/>
	public interface IBoard<out THex> : IDirectedNavigableBoard, IFovBoard<THex>
	  where THex : IHex {
		#region Methods and Properties
		/// <summary>
		/// Provides geometric information for hexagon drawing.
		/// </summary>
		Size GridSize { get; }
		/// <summary>
		/// Cutoff radius from <strong>FovInfo.OriginCoords</strong> hex for calculating shortest paths.  Results are co-extensive with range-1.
		/// </summary>
		int RangeCutoff { get; }
		/// <summary>
		/// Determines whether the hex with the specified coordinates is on the board.
		/// </summary>
		/// <param name="coords"><strong>HexCoords</strong> to test.</param>
		/// <returns><strong>true</strong> if <strong>coords</strong> represent a hex is in the board.</returns>
		bool IsOnboard(HexCoords coords);
		/// <summary>
		/// Conversion of of elevation level to meters ASL
		/// <param name="elevationLevel">Index into <strong>Board.ElevationConversionTable</strong>.</param>
		/// </summary>
		int ElevationASL(int elevationLevel);
		#endregion
	}
}
