
/*
 * Scale modes stored as int. Multiply is an alias of Absolute, both 2.
 */
namespace BelroTo.Sdk.Internals
{
	public enum WidgetPartScaleMode : int
	{
		None = 0,
		Relative = 1,
		Absolute = 2,
		Multiply = Absolute,
	}
}
