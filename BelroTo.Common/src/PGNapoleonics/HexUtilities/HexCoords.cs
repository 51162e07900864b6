using System;
using BelroTo.Common.HexagonMap;
using BelroTo.Common.Master.Dto.Epic;
using PGNapoleonics.HexUtilities.Common;

namespace PGNapoleonics.HexUtilities {
	/// <summary>
	/// Coordinates of a hex on the board. User holds the row in X and the column in Y (see CubeCoordinates);
	/// Epic gives the same hex as an Epic map point (X column, Y row).
	/// </summary>
	public struct HexCoords : IEquatable<HexCoords> {
		public HexCoords(IntVector2D user) { User = user; }

		public IntVector2D User { get; }

		public DiscretePointDto Epic => (DiscretePointDto)(CubeCoordinates)User;

		/// <summary>
		/// Hexside h is the cube direction (h + 4) % 6, the reverse of CubeCoordinates.DirectionHexside.
		/// </summary>
		public HexCoords GetNeighbour(Hexside hexside) =>
			new HexCoords(((CubeCoordinates)User).Neighbour(((int)hexside + 4) % 6));

		public bool Equals(HexCoords other) => User.Equals(other.User);
		public override bool Equals(object obj) => obj is HexCoords && Equals((HexCoords)obj);
		public override int GetHashCode() => User.GetHashCode();
		public static bool operator ==(HexCoords lhs, HexCoords rhs) => lhs.Equals(rhs);
		public static bool operator !=(HexCoords lhs, HexCoords rhs) => !lhs.Equals(rhs);
		public override string ToString() => Epic.ToString();
	}
}
