/*
 * Plain width/height pair for GUI sizes, built from two floats or from a Vector2's X and Y, and
 * scalable by one factor.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// A width and height in GUI units.
    /// </summary>
    public struct Size
    {
        public Size(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public Size(Vector2 size)
            : this(size.X, size.Y)
        {
        }

        public float Width { get; set; }

        public float Height { get; set; }

        /// <summary>
        /// Both axes get the same factor: (4, 2) * 1.5 gives (6, 3).
        /// </summary>
        public static Size operator *(Size size, float factor)
        {
            return new Size(size.Width * factor, size.Height * factor);
        }
    }
}
