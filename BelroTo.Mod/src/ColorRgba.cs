namespace BelroTo.Mod
{
    /// <summary>
    /// Packed message colours, as Gui.Message and Engine.Log take them.
    /// </summary>
    public static class ColorRgba
    {
        public static readonly uint Red = GuiColor.Red.Value;
        public static readonly uint Green = GuiColor.Green.Value;
    }
}
