using BelroTo.Sdk.Internals.Native;
using BelroTo.Sdk.Internals.Tools;
using BelroTo.Sdk.Tools;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// The two Single modes keep text on one line; Multi allows several lines.
	/// </summary>
	public enum TextSizing : int
	{
		ScaleSingle = 0,
		CropSingle = 1,
		Multi = 2,
	}
}
