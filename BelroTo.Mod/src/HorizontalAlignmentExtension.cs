/*
 * Extension methods that turn the GUI alignment enums into the matching text alignments, so text
 * can follow a control's layout alignment.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public static class HorizontalAlignmentExtension
    {
        /// <summary>
        /// Disabled maps to Center, like Center itself.
        /// </summary>
        public static TextHorizontalAlignment ToTextAlignment(this GuiHorizontalAlignment alignment)
        {
            switch (alignment)
            {
                case GuiHorizontalAlignment.Disabled:
                    return TextHorizontalAlignment.Center;
                case GuiHorizontalAlignment.Left:
                    return TextHorizontalAlignment.Left;
                case GuiHorizontalAlignment.Center:
                    return TextHorizontalAlignment.Center;
                case GuiHorizontalAlignment.Right:
                    return TextHorizontalAlignment.Right;
            }
            // Any value not in the switch also falls back to Center, so the method always returns
            // a valid alignment.
            return TextHorizontalAlignment.Center;
        }

        /// <summary>
        /// The same for vertical alignment: Disabled and any value not listed give Center.
        /// </summary>
        public static TextVerticalAlignment ToTextAlignment(this GuiVerticalAlignment alignment)
        {
            switch (alignment)
            {
                case GuiVerticalAlignment.Top:
                    return TextVerticalAlignment.Top;
                case GuiVerticalAlignment.Bottom:
                    return TextVerticalAlignment.Bottom;
            }
            return TextVerticalAlignment.Center;
        }
    }
}
