using System;
using System.Runtime.InteropServices;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Two floats, blittable: the engine reads and writes it by ref.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
	public struct Vector2
	{
		public float X;
		public float Y;

		public static readonly Vector2 Zero = new Vector2(0f, 0f);

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}

		public Vector2(float value) : this(value, value)
		{
		}

		/// <summary>
		/// The point at the given angle (radians, from the X axis) and distance from the origin.
		/// </summary>
		public static Vector2 FromPolar(float angle, float length = 1f)
		{
			return new Vector2((float)Math.Cos(angle) * length, (float)Math.Sin(angle) * length);
		}

		public Vector2 XY { get { return this; } }
		public Vector2 YX { get { return new Vector2(Y, X); } }
		public Vector3 XYY { get { return new Vector3(X, Y, Y); } }

		/// <summary>
		/// The point at the given angle on the ellipse with the given radii along X and Y.
		/// </summary>
		public static Vector2 FromPolar(float angle, Vector2 radii)
		{
			return new Vector2((float)Math.Cos(angle) * radii.X, (float)Math.Sin(angle) * radii.Y);
		}

		public float LengthSqr()
		{
			return X * X + Y * Y;
		}

		public float Length()
		{
			return (float)Math.Sqrt(LengthSqr());
		}

		public float Dot(Vector2 v)
		{
			return X * v.X + Y * v.Y;
		}

		public float Distance(Vector2 v)
		{
			return (this - v).Length();
		}

		public Vector2 Lerp(Vector2 to, float t)
		{
			return this + (to - this) * t;
		}

		/// <summary>
		/// A zero vector stays zero.
		/// </summary>
		public Vector2 Normalize()
		{
			float len;
			return TryNormalize(out len);
		}

		/// <summary>
		/// Gives the unit vector and the length it had; a zero length gives the vector unchanged.
		/// </summary>
		public Vector2 TryNormalize(out float length)
		{
			length = Length();
			return length > 0f ? this / length : this;
		}

		public Vector2 Rotate90CW()
		{
			return new Vector2(Y, -X);
		}

		public Vector2 Rotated90CCW()
		{
			return new Vector2(-Y, X);
		}

		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
		public static Vector2 operator *(Vector2 a, Vector2 b) { return new Vector2(a.X * b.X, a.Y * b.Y); }
		public static Vector2 operator /(Vector2 a, Vector2 b) { return new Vector2(a.X / b.X, a.Y / b.Y); }
		public static Vector2 operator +(Vector2 a, float b) { return new Vector2(a.X + b, a.Y + b); }
		public static Vector2 operator -(Vector2 a, float b) { return new Vector2(a.X - b, a.Y - b); }
		public static Vector2 operator *(Vector2 a, float b) { return new Vector2(a.X * b, a.Y * b); }
		public static Vector2 operator *(float a, Vector2 b) { return b * a; }
		public static Vector2 operator /(Vector2 a, float b) { return new Vector2(a.X / b, a.Y / b); }
		public static Vector2 operator -(Vector2 a) { return new Vector2(-a.X, -a.Y); }

		/// <summary>
		/// A float stands for the vector with that value in both components.
		/// </summary>
		public static implicit operator Vector2(float value) { return new Vector2(value); }

		public static bool operator ==(Vector2 a, Vector2 b) { return a.X == b.X && a.Y == b.Y; }
		public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }

		public override bool Equals(object obj)
		{
			return obj is Vector2 && this == (Vector2)obj;
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() ^ (Y.GetHashCode() << 2);
		}

		public override string ToString()
		{
			return string.Format("({0}, {1})", X, Y);
		}
	}
}
