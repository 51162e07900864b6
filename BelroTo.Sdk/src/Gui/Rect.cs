using BelroTo.Sdk.Internals;

namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// A rectangle given by its top-left corner (X, Y) and its size; Y grows downward, so Y2 is the
    /// bottom edge.
    /// </summary>
    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public float X { get; set; }

        public float Y { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        /// <summary>
        /// The right edge.
        /// </summary>
        public float X2 => X + Width;

        /// <summary>
        /// The bottom edge.
        /// </summary>
        public float Y2 => Y + Height;

        public Vector2 XY => new Vector2(X, Y);

        /// <summary>
        /// The top-left corner.
        /// </summary>
        public Point Position => new Point(X, Y);

        public Vector2 WH => new Vector2(Width, Height);

        /// <summary>
        /// Shrinks the rectangle by the padding on each side; the top padding lowers Y.
        /// </summary>
        public static Rect operator -(Rect rect, Padding padding)
        {
            return new Rect(rect.X + padding.Left, rect.Y + padding.Top, rect.Width - padding.LeftRight, rect.Height - padding.TopBottom);
        }
    }
}
