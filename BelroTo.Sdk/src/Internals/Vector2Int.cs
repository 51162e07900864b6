/*
 * Integer pair with component-wise arithmetic against another pair or a scalar int; each operator
 * returns a new value and leaves its operands unchanged, and Json.NET writes the X and Y fields
 * themselves.
 */
using System;
using System.Runtime.InteropServices;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Two ints, blittable: the engine reads and writes it by ref (terrain cells, pixels).
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
	public struct Vector2Int
	{
		public int X;
		public int Y;

		public static readonly Vector2Int Zero = new Vector2Int(0, 0);

		public Vector2Int(int x, int y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// Fills both components with one value, so new Vector2Int(3) is (3, 3); the implicit int
		/// conversion goes through here.
		/// </summary>
		public Vector2Int(int value) : this(value, value)
		{
		}

		/// <summary>
		/// Returns a copy of the struct itself, since structs are passed by value.
		/// </summary>
		public Vector2Int XY { get { return this; } }

		public static Vector2Int operator +(Vector2Int a, int b) { return new Vector2Int(a.X + b, a.Y + b); }
		public static Vector2Int operator -(Vector2Int a, int b) { return new Vector2Int(a.X - b, a.Y - b); }
		public static Vector2Int operator +(Vector2Int a, Vector2Int b) { return new Vector2Int(a.X + b.X, a.Y + b.Y); }
		public static Vector2Int operator -(Vector2Int a, Vector2Int b) { return new Vector2Int(a.X - b.X, a.Y - b.Y); }
		public static Vector2Int operator *(Vector2Int a, int b) { return new Vector2Int(a.X * b, a.Y * b); }
		/// <summary>
		/// Integer division truncates toward zero, so (7, -7) / 2 gives (3, -3); a divisor of 0
		/// throws DivideByZeroException.
		/// </summary>
		public static Vector2Int operator /(Vector2Int a, int b) { return new Vector2Int(a.X / b, a.Y / b); }

		/// <summary>
		/// An int stands for the vector with that value in both components.
		/// </summary>
		public static implicit operator Vector2Int(int value) { return new Vector2Int(value); }

		public static bool operator ==(Vector2Int a, Vector2Int b) { return a.X == b.X && a.Y == b.Y; }
		public static bool operator !=(Vector2Int a, Vector2Int b) { return !(a == b); }

		public override bool Equals(object obj)
		{
			return obj is Vector2Int && this == (Vector2Int)obj;
		}

		public override int GetHashCode()
		{
			// Multiplication binds tighter than ^, so this is (X * 397) ^ Y: (1, 2) hashes to 397
			// ^ 2 = 399.
			return X * 397 ^ Y;
		}

		public override string ToString()
		{
			return string.Format("({0}, {1})", X, Y);
		}
	}
}
