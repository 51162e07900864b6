
/*
 * Rotation modes stored as int. Absolute is an alias of MeshCenter, both 1.
 */
namespace BelroTo.Sdk.Internals
{
	public enum WidgetPartRotationMode : int
	{
		None = 0,
		MeshCenter = 1,
		WidgetCenter = 2,
		Absolute = MeshCenter,
	}
}
