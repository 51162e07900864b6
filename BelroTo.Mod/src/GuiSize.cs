namespace BelroTo.Mod
{
    /// <summary>
    /// Size of a Gui control in percent of the screen.
    /// </summary>
    public struct GuiSize
    {
        public float Width;
        public float Height;

        public GuiSize(float fWidth, float fHeight)
        {
            Width = fWidth;
            Height = fHeight;
        }

        public bool IsSame(GuiSize other)
        {
            return Width == other.Width && Height == other.Height;
        }
    }
}
