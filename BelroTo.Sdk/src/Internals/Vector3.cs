using System;
using System.Runtime.InteropServices;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Three floats, blittable: the engine reads and writes it by ref. X is right, Y forward, Z up.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
	public struct Vector3
	{
		public float X;
		public float Y;
		public float Z;

		public static readonly Vector3 Zero = new Vector3(0f);
		public static readonly Vector3 Right = new Vector3(1f, 0f, 0f);
		public static readonly Vector3 Left = new Vector3(-1f, 0f, 0f);
		public static readonly Vector3 Forward = new Vector3(0f, 1f, 0f);
		public static readonly Vector3 Backward = new Vector3(0f, -1f, 0f);
		public static readonly Vector3 Up = new Vector3(0f, 0f, 1f);
		public static readonly Vector3 Down = new Vector3(0f, 0f, -1f);

		public Vector3(float x, float y, float z = 0f)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public Vector3(float value) : this(value, value, value)
		{
		}

		public Vector3(Vector2 xy, float z) : this(xy.X, xy.Y, z)
		{
		}

		public Vector2 XY { get { return new Vector2(X, Y); } }
		public Vector2 XZ { get { return new Vector2(X, Z); } }
		public Vector2 YZ { get { return new Vector2(Y, Z); } }

		public bool IsFinite
		{
			get { return !float.IsNaN(X) && !float.IsInfinity(X) && !float.IsNaN(Y) && !float.IsInfinity(Y) && !float.IsNaN(Z) && !float.IsInfinity(Z); }
		}

		public float LengthSqr()
		{
			return X * X + Y * Y + Z * Z;
		}

		public float Length()
		{
			return (float)Math.Sqrt(LengthSqr());
		}

		public float Dot(Vector3 v)
		{
			return X * v.X + Y * v.Y + Z * v.Z;
		}

		public Vector3 Cross(Vector3 v)
		{
			return new Vector3(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
		}

		public float Distance(Vector3 v)
		{
			return (this - v).Length();
		}

		/// <summary>
		/// Turns the vector around the Y (forward) axis by the given angle in radians.
		/// </summary>
		public Vector3 RotateY(float angle)
		{
			float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
			return new Vector3(X * c + Z * s, Y, Z * c - X * s);
		}

		/// <summary>
		/// Turns the vector around the Z (up) axis by the given angle in radians.
		/// </summary>
		public Vector3 RotateZ(float angle)
		{
			float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
			return new Vector3(X * c - Y * s, X * s + Y * c, Z);
		}

		public Vector3 Lerp(Vector3 to, float t)
		{
			return this + (to - this) * t;
		}

		/// <summary>
		/// A zero vector stays zero.
		/// </summary>
		public Vector3 Normalize()
		{
			float len;
			return TryNormalize(out len);
		}

		/// <summary>
		/// Gives the unit vector and the length it had; a zero length gives the vector unchanged.
		/// </summary>
		public Vector3 TryNormalize(out float length)
		{
			length = Length();
			return length > 0f ? this / length : this;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
		public static Vector3 operator *(Vector3 a, Vector3 b) { return new Vector3(a.X * b.X, a.Y * b.Y, a.Z * b.Z); }
		public static Vector3 operator /(Vector3 a, Vector3 b) { return new Vector3(a.X / b.X, a.Y / b.Y, a.Z / b.Z); }
		public static Vector3 operator +(Vector3 a, float b) { return new Vector3(a.X + b, a.Y + b, a.Z + b); }
		public static Vector3 operator -(Vector3 a, float b) { return new Vector3(a.X - b, a.Y - b, a.Z - b); }
		public static Vector3 operator *(Vector3 a, float b) { return new Vector3(a.X * b, a.Y * b, a.Z * b); }
		public static Vector3 operator *(float a, Vector3 b) { return b * a; }
		public static Vector3 operator /(Vector3 a, float b) { return new Vector3(a.X / b, a.Y / b, a.Z / b); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.X, -a.Y, -a.Z); }

		/// <summary>
		/// A float stands for the vector with that value in every component (uniform scale,
		/// offset along a direction).
		/// </summary>
		public static implicit operator Vector3(float value) { return new Vector3(value); }

		public static bool operator ==(Vector3 a, Vector3 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
		public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
		/// <summary>
		/// The comparisons hold only when they hold for every component.
		/// </summary>
		public static bool operator <(Vector3 a, Vector3 b) { return a.X < b.X && a.Y < b.Y && a.Z < b.Z; }
		public static bool operator >(Vector3 a, Vector3 b) { return a.X > b.X && a.Y > b.Y && a.Z > b.Z; }
		public static bool operator <=(Vector3 a, Vector3 b) { return a.X <= b.X && a.Y <= b.Y && a.Z <= b.Z; }
		public static bool operator >=(Vector3 a, Vector3 b) { return a.X >= b.X && a.Y >= b.Y && a.Z >= b.Z; }

		public override bool Equals(object obj)
		{
			return obj is Vector3 && this == (Vector3)obj;
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() ^ (Y.GetHashCode() << 2) ^ (Z.GetHashCode() >> 2);
		}

		public override string ToString()
		{
			return string.Format("({0}, {1}, {2})", X, Y, Z);
		}
	}
}
