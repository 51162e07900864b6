/*
 * Lists vertical GUI alignments, with Disabled at 0 before top, center and bottom.
 */
namespace BelroTo.Mod
{
    public enum GuiVerticalAlignment
    {
        Disabled = 0,
        Top = 1,
        Center = 2,
        Bottom = 3,
    }
}
