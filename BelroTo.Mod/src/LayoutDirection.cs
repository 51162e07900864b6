/*
 * Gives a layout's direction: horizontal (0) or vertical (1).
 */
namespace BelroTo.Mod
{
    public enum LayoutDirection
    {
        Horizontal = 0,
        Vertical = 1
    }
}
