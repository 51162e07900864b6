using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    /// <summary>
    /// Text border of a Gui label in percent of the screen, like the other Gui sizes.
    /// </summary>
    public struct GuiTextBorder
    {
        public float Left;
        public float Top;
        public float Right;
        public float Bottom;

        public GuiTextBorder(float all)
        {
            Left = Top = Right = Bottom = all;
        }

        /// <summary>
        /// The border in pixels, as TextWidget.TextBorder takes it.
        /// </summary>
        public Border ToBorder()
        {
            return new Border(Left / 100 * UI.Size.X, Top / 100 * UI.Size.Y, Right / 100 * UI.Size.X, Bottom / 100 * UI.Size.Y);
        }
    }
}
