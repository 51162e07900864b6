using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    /// <summary>
    /// Position of a Gui control in percent of the screen.
    /// </summary>
    public struct GuiPoint
    {
        public float X;
        public float Y;

        public GuiPoint(float x, float y)
        {
            X = x;
            Y = y;
        }

        public GuiPoint(Vector2 vector)
        {
            X = vector.X;
            Y = vector.Y;
        }

        public Vector2 Vector2 => new Vector2(X, Y);
    }
}
