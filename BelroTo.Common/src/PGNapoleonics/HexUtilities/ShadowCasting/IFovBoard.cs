using System;
using System.Drawing;
using PGNapoleonics.HexUtilities.Common;

namespace PGNapoleonics.HexUtilities.ShadowCasting {
	/// <summary>
	/// Provides the complete interface for a bounded hexagonal map with shortest path and field of view calculations.
	/// </summary>
	/// <typeparam name="THex">Type of <strong>Hex</strong> storage in board.</typeparam>
	/// <seealso cref="PGNapoleonics.HexUtilities.IHex"/>
	public interface IFovBoard<out THex>
	  where THex : IHex {
		#region Methods and Properties
		/// <summary>
		/// Maximum visibility in hexes.
		/// </summary>
		int FovRadius { get; set; }
		/// <summary>
		/// Dimensions of terrain map in hexes.
		/// </summary>
		Size MapSizeHexes { get; }
		/// <summary>
		/// Allows casting <strong>Terrains[]</strong> into a two-dimensional array.
		/// </summary>
		/// <remarks>
		///	<strong>Terrains[i,j]</strong> corresponds to <strong>Board[i, j]</strong>.
		///	Indices in the range <c>[0, GridSize - 1]</c> are on-board.
		///</remarks>    
		THex this[HexCoords coords] { get; }
		/// <summary>
		/// Determines whether the hex specified by the specified coordinates is in the terrain map.
		/// </summary>
		/// <param name="coords">Coordinates of hex to test.</param>
		/// <returns><strong>true</strong> if specified hex is in terrain map.</returns>
		bool IsOnboard(HexCoords coords);
		/// <summary>
		/// Determines whether the hex with the specified coordinates can be passed.
		/// </summary>
		/// <param name="coords">Coordinates of hex to test.</param>
		/// <returns><strong>true</strong> if the hex is passable.</returns>
		bool IsPassable(HexCoords coords);
		#endregion
	}
}
