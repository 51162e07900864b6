namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// Spacing on each side of a rectangle.
    /// </summary>
    public struct Padding
    {
        public static readonly Padding None = new Padding(0);

        public Padding(float all)
            : this(all, all, all, all)
        {
        }

        public Padding(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; set; }

        public float Top { get; set; }

        public float Right { get; set; }

        public float Bottom { get; set; }

        /// <summary>
        /// Left plus right.
        /// </summary>
        public float LeftRight => Left + Right;

        /// <summary>
        /// Top plus bottom.
        /// </summary>
        public float TopBottom => Top + Bottom;

        /// <summary>
        /// The spacing when all four sides have the same one, otherwise -1.
        /// </summary>
        public float All => Left == Top && Top == Right && Right == Bottom ? Left : -1;

        public static Padding operator *(Padding padding, float factor)
        {
            return new Padding(padding.Left * factor, padding.Top * factor, padding.Right * factor, padding.Bottom * factor);
        }
    }
}
