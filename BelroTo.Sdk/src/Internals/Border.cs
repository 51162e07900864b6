using System.Runtime.InteropServices;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Space kept free on each side of a widget's text; passed to the engine by ref.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Border
	{
		public float Left;
		public float Top;
		public float Right;
		public float Bottom;

		public Border(float left, float top, float right, float bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}
	}
}
