
/*
 * Translation modes stored as int. Absolute is an alias of Relative, both 1.
 */
namespace BelroTo.Sdk.Internals
{
	public enum WidgetPartTranslationMode : int
	{
		None = 0,
		Relative = 1,
		Absolute = Relative,
	}
}
