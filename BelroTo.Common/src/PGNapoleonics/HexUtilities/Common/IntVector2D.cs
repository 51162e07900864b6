using System;

namespace PGNapoleonics.HexUtilities.Common {
	/// <summary>
	/// An integer pair; as hex user coordinates X is the row and Y the column.
	/// </summary>
	public struct IntVector2D : IEquatable<IntVector2D> {
		public IntVector2D(int x, int y) { X = x; Y = y; }

		public int X { get; }
		public int Y { get; }

		public bool Equals(IntVector2D other) => X == other.X && Y == other.Y;
		public override bool Equals(object obj) => obj is IntVector2D && Equals((IntVector2D)obj);
		public override int GetHashCode() => X * 397 ^ Y;
		public override string ToString() => $"({X},{Y})";
	}
}
