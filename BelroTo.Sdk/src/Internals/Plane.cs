using System.Runtime.InteropServices;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Plane of the points p with Normal.Dot(p) + D == 0; passed to the engine by ref.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Plane
	{
		public Vector3 Normal;
		public float D;

		public Plane(Vector3 normal, float d)
		{
			Normal = normal;
			D = d;
		}
	}
}
