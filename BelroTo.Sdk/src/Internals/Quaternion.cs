using System;
using System.Runtime.InteropServices;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Rotation as four floats (X, Y, Z, W), blittable: the engine reads and writes it by ref.
	/// Parent turns a local value into the parent's space, Local turns it back.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
	public struct Quaternion
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public static readonly Quaternion Identity = new Quaternion(0f, 0f, 0f, 1f);

		public Quaternion(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		/// <summary>
		/// Rotation of the given angle (radians) around a unit axis.
		/// </summary>
		public static Quaternion FromAxisAngle(Vector3 axis, float angle)
		{
			float s = (float)Math.Sin(angle * 0.5f);
			return new Quaternion(axis.X * s, axis.Y * s, axis.Z * s, (float)Math.Cos(angle * 0.5f));
		}

		/// <summary>
		/// Rotation that turns Vector3.Right, Forward and Up into the given orthonormal axes.
		/// </summary>
		public static Quaternion FromVectors(Vector3 right, Vector3 forward, Vector3 up)
		{
			float m00 = right.X, m10 = right.Y, m20 = right.Z;
			float m01 = forward.X, m11 = forward.Y, m21 = forward.Z;
			float m02 = up.X, m12 = up.Y, m22 = up.Z;
			float trace = m00 + m11 + m22;
			float s;

			if (trace > 0f)
			{
				s = (float)Math.Sqrt(trace + 1f) * 2f;
				return new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
			}
			if (m00 > m11 && m00 > m22)
			{
				s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
				return new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
			}
			if (m11 > m22)
			{
				s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
				return new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
			}
			s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
			return new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
		}

		public bool IsFinite
		{
			get { return !float.IsNaN(X) && !float.IsInfinity(X) && !float.IsNaN(Y) && !float.IsInfinity(Y) && !float.IsNaN(Z) && !float.IsInfinity(Z) && !float.IsNaN(W) && !float.IsInfinity(W); }
		}

		/// <summary>
		/// Finite and not shorter than a unit quaternion (within float error).
		/// </summary>
		public bool IsSane
		{
			get { return IsFinite && LengthSqr() >= 1f - 1e-3f; }
		}

		/// <summary>
		/// The X, Y, Z part.
		/// </summary>
		public Vector3 Vector { get { return new Vector3(X, Y, Z); } }

		public Vector3 Forward { get { return Parent(Vector3.Forward); } }

		public float LengthSqr()
		{
			return X * X + Y * Y + Z * Z + W * W;
		}

		public float Dot(Quaternion q)
		{
			return X * q.X + Y * q.Y + Z * q.Z + W * q.W;
		}

		public Quaternion Conjugate()
		{
			return new Quaternion(-X, -Y, -Z, W);
		}

		public Quaternion Normalize()
		{
			float len = (float)Math.Sqrt(LengthSqr());
			return len > 0f ? new Quaternion(X / len, Y / len, Z / len, W / len) : Identity;
		}

		/// <summary>
		/// This rotation followed, in its own frame, by q.
		/// </summary>
		public Quaternion Multiply(Quaternion q)
		{
			return new Quaternion(
				W * q.X + X * q.W + Y * q.Z - Z * q.Y,
				W * q.Y - X * q.Z + Y * q.W + Z * q.X,
				W * q.Z + X * q.Y - Y * q.X + Z * q.W,
				W * q.W - X * q.X - Y * q.Y - Z * q.Z);
		}

		public Vector3 Parent(Vector3 v)
		{
			var q = new Vector3(X, Y, Z);
			var t = q.Cross(v) * 2f;
			return v + t * W + q.Cross(t);
		}

		public Vector3 Local(Vector3 v)
		{
			return Conjugate().Parent(v);
		}

		public Quaternion Parent(Quaternion q)
		{
			return Multiply(q);
		}

		public Quaternion Local(Quaternion q)
		{
			return Conjugate().Multiply(q);
		}

		/// <summary>
		/// Normalized linear blend along the shorter arc.
		/// </summary>
		public Quaternion NLerp(Quaternion to, float t)
		{
			float sign = Dot(to) < 0f ? -1f : 1f;
			return new Quaternion(
				X + (to.X * sign - X) * t,
				Y + (to.Y * sign - Y) * t,
				Z + (to.Z * sign - Z) * t,
				W + (to.W * sign - W) * t).Normalize();
		}

		public static Quaternion operator +(Quaternion a, Quaternion b) { return new Quaternion(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W); }
		public static Quaternion operator *(Quaternion a, float b) { return new Quaternion(a.X * b, a.Y * b, a.Z * b, a.W * b); }
		public static Quaternion operator *(Quaternion a, Quaternion b) { return a.Multiply(b); }
		public static Vector3 operator *(Quaternion a, Vector3 v) { return a.Parent(v); }

		public static bool operator ==(Quaternion a, Quaternion b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W; }
		public static bool operator !=(Quaternion a, Quaternion b) { return !(a == b); }

		public override bool Equals(object obj)
		{
			return obj is Quaternion && this == (Quaternion)obj;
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
