/*
 * Font style flags; BoldItalic combines the Bold and Italic bits, giving 3.
 */
namespace BelroTo.Sdk.Gui
{
    public enum FontStyle
    {
        Regular = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = Bold | Italic,
    }
}
