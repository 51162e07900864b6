using BelroTo.Sdk.Internals.Native;
using BelroTo.Sdk.Internals.Tools;
using BelroTo.Sdk.Tools;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Bounds for an integer option; nothing here enforces Min not exceeding Max.
	/// </summary>
	public struct IntOptionDesc
	{
		public int Min;
		public int Max;
	}
}
