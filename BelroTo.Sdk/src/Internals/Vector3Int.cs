/*
 * Integer triple with exact component-wise equality and a hash; it has no arithmetic operators and
 * no Json attribute.
 */
using System.Runtime.InteropServices;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Three ints (cube coordinates of the strategic map).
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Vector3Int
	{
		public int X;
		public int Y;
		public int Z;

		public static readonly Vector3Int Zero = new Vector3Int(0, 0, 0);

		public Vector3Int(int x, int y, int z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public static bool operator ==(Vector3Int a, Vector3Int b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
		public static bool operator !=(Vector3Int a, Vector3Int b) { return !(a == b); }

		public override bool Equals(object obj)
		{
			return obj is Vector3Int && this == (Vector3Int)obj;
		}

		public override int GetHashCode()
		{
			// Folds each component in with a multiply by 397 and an XOR: (1, 0, 0) gives 397 * 397
			// = 157609, (0, 0, 1) gives 1.
			return (X * 397 ^ Y) * 397 ^ Z;
		}

		public override string ToString()
		{
			return string.Format("({0}, {1}, {2})", X, Y, Z);
		}
	}
}
