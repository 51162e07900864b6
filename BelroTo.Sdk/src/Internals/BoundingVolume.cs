using System;
using System.Runtime.InteropServices;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Axis-aligned box. Min and Max are fields because the wrappers pass them to the engine by
	/// out/ref.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct BoundingVolume
	{
		public Vector3 Min;
		public Vector3 Max;

		public BoundingVolume(Vector3 min, Vector3 max)
		{
			Min = min;
			Max = max;
		}

		public Vector3 Size { get { return Max - Min; } }

		public Vector3 Center { get { return (Min + Max) * 0.5f; } }

		/// <summary>
		/// Radius of the sphere around Center that holds the box.
		/// </summary>
		public float Radius { get { return Size.Length() * 0.5f; } }

		// Corners: front/back is +Y/-Y, upper/lower +Z/-Z, right/left +X/-X.
		public Vector3 FrontLowerLeft { get { return new Vector3(Min.X, Max.Y, Min.Z); } }
		public Vector3 FrontLowerRight { get { return new Vector3(Max.X, Max.Y, Min.Z); } }
		public Vector3 FrontUpperLeft { get { return new Vector3(Min.X, Max.Y, Max.Z); } }
		public Vector3 BackLowerLeft { get { return new Vector3(Min.X, Min.Y, Min.Z); } }
		public Vector3 BackLowerRight { get { return new Vector3(Max.X, Min.Y, Min.Z); } }
		public Vector3 BackUpperRight { get { return new Vector3(Max.X, Min.Y, Max.Z); } }

		/// <summary>
		/// Grows the box to hold the point.
		/// </summary>
		public void Add(Vector3 point)
		{
			Min = new Vector3(Math.Min(Min.X, point.X), Math.Min(Min.Y, point.Y), Math.Min(Min.Z, point.Z));
			Max = new Vector3(Math.Max(Max.X, point.X), Math.Max(Max.Y, point.Y), Math.Max(Max.Z, point.Z));
		}

		/// <summary>
		/// Grows the box to hold the other box.
		/// </summary>
		public void Add(BoundingVolume volume)
		{
			Add(volume.Min);
			Add(volume.Max);
		}

		public override string ToString()
		{
			return string.Format("({0}, {1})", Min, Max);
		}
	}
}
