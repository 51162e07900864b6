/*
 * Four-float value with component-wise arithmetic, getters that drop trailing components, and
 * exact equality; each operator returns a new value, and Json.NET writes the four fields
 * themselves.
 */
using System;
using System.Runtime.InteropServices;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Four floats, blittable: the engine reads and writes it by ref.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
	public struct Vector4
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public static readonly Vector4 Zero = new Vector4(0f, 0f, 0f, 0f);

		public Vector4(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		/// <summary>
		/// Widens a Vector3 by appending w, the reverse of XYZ: new Vector4(v, 1f).XYZ gives back
		/// v's components.
		/// </summary>
		public Vector4(Vector3 xyz, float w) : this(xyz.X, xyz.Y, xyz.Z, w)
		{
		}

		public Vector2 XY { get { return new Vector2(X, Y); } }
		public Vector3 XYZ { get { return new Vector3(X, Y, Z); } }

		public static Vector4 operator +(Vector4 a, Vector4 b) { return new Vector4(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W); }
		public static Vector4 operator -(Vector4 a, Vector4 b) { return new Vector4(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W); }
		public static Vector4 operator *(Vector4 a, float b) { return new Vector4(a.X * b, a.Y * b, a.Z * b, a.W * b); }
		/// <summary>
		/// Float division does not throw: dividing (2, 0, -2, 1) by 0 gives (Infinity, NaN,
		/// -Infinity, Infinity).
		/// </summary>
		public static Vector4 operator /(Vector4 a, float b) { return new Vector4(a.X / b, a.Y / b, a.Z / b, a.W / b); }

		/// <summary>
		/// A float stands for the vector with that value in all four components.
		/// </summary>
		public static implicit operator Vector4(float value) { return new Vector4(value, value, value, value); }

		/// <summary>
		/// Compares with float ==, so 0 and -0 count as equal and a NaN component makes a vector
		/// unequal to itself, in Equals as well.
		/// </summary>
		public static bool operator ==(Vector4 a, Vector4 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W; }
		public static bool operator !=(Vector4 a, Vector4 b) { return !(a == b); }

		public override bool Equals(object obj)
		{
			return obj is Vector4 && this == (Vector4)obj;
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() ^ (Y.GetHashCode() << 2) ^ (Z.GetHashCode() >> 2) ^ (W.GetHashCode() >> 1);
		}

		public override string ToString()
		{
			return string.Format("({0}, {1}, {2}, {3})", X, Y, Z, W);
		}
	}
}
