/*
 * A two-coordinate value with componentwise addition and subtraction.
 */
namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// A position in GUI units; Y grows downward.
    /// </summary>
    public struct Point
    {
        public Point(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }

        public float Y { get; set; }

        /// <summary>
        /// Adds each axis, so (1, 2) + (3, 4) gives (4, 6).
        /// </summary>
        public static Point operator +(Point a, Point b)
        {
            return new Point(a.X + b.X, a.Y + b.Y);
        }

        /// <summary>
        /// Subtracts each axis; a - b is the offset from b to a.
        /// </summary>
        public static Point operator -(Point a, Point b)
        {
            return new Point(a.X - b.X, a.Y - b.Y);
        }
    }
}
