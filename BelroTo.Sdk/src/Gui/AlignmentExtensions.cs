using BelroTo.Sdk.Internals;

namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// Helpers for working with <see cref="Alignment"/> values.
    /// </summary>
    public static class AlignmentExtensions
    {
        /// <summary>
        /// Gets the horizontal text alignment matching the alignment.
        /// </summary>
        /// <param name="value">The alignment.</param>
        /// <returns>The horizontal text alignment; centered if none is set.</returns>
        public static TextHorizontalAlignment GetHorizontalTextAlignment(this Alignment value)
        {
            // The checks run in order, so a value carrying several horizontal flags resolves to
            // the first match; Left wins over Center, and Center over Right.
            if ((value & Alignment.Left) == Alignment.Left)
            {
                return TextHorizontalAlignment.Left;
            }
            else if ((value & Alignment.Center) == Alignment.Center)
            {
                return TextHorizontalAlignment.Center;
            }
            else if ((value & Alignment.Right) == Alignment.Right)
            {
                return TextHorizontalAlignment.Right;
            }
            // No horizontal flag set, for example a purely vertical alignment, falls back to
            // centered text.
            return TextHorizontalAlignment.Center;
        }

        /// <summary>
        /// Gets the vertical text alignment matching the alignment.
        /// </summary>
        /// <param name="value">The alignment.</param>
        /// <returns>The vertical text alignment; centered if none is set.</returns>
        public static TextVerticalAlignment GetVerticalTextAlignment(this Alignment value)
        {
            // Top is tested before Middle and Bottom, so it wins when more than one vertical flag
            // is set.
            if ((value & Alignment.Top) == Alignment.Top)
            {
                return TextVerticalAlignment.Top;
            }
            else if ((value & Alignment.Middle) == Alignment.Middle)
            {
                // Middle in the layout flags maps to Center in the text alignment.
                return TextVerticalAlignment.Center;
            }
            else if ((value & Alignment.Bottom) == Alignment.Bottom)
            {
                return TextVerticalAlignment.Bottom;
            }
            // With no vertical flag set, text is centered vertically.
            return TextVerticalAlignment.Center;
        }

        /// <summary>
        /// Gets the vertical part of the alignment.
        /// </summary>
        /// <param name="value">The alignment.</param>
        /// <returns>The alignment without its horizontal flags.</returns>
        public static Alignment GetVertical(this Alignment value)
        {
            // Clears every bit of the Horizontal mask and keeps all other bits, including any
            // outside both masks.
            value = value & ~Alignment.Horizontal;
            return value;
        }

        /// <summary>
        /// Gets the horizontal part of the alignment.
        /// </summary>
        /// <param name="value">The alignment.</param>
        /// <returns>The alignment without its vertical flags.</returns>
        public static Alignment GetHorizontal(this Alignment value)
        {
            // Clears every bit of the Vertical mask, keeping the horizontal bits and any others.
            value = value & ~Alignment.Vertical;
            return value;
        }
    }
}
