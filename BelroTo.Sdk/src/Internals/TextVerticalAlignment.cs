
/*
 * Vertical text alignment stored as int. Middle is an alias of Center.
 */
namespace BelroTo.Sdk.Internals
{
	public enum TextVerticalAlignment : int
	{
		Top = 0,
		Center = 1,
		Bottom = 2,
		Middle = Center,
	}
}
