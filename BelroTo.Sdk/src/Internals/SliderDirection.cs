
/*
 * Slider orientation stored as int: Vertical is 0 and Horizontal is 1.
 */
namespace BelroTo.Sdk.Internals
{
	public enum SliderDirection : int
	{
		Vertical = 0,
		Horizontal = 1,
	}
}
