namespace BelroTo.Mod
{
    /// <summary>
    /// Explicit values as in GuiVerticalAlignment; Disabled is 0, the default of an unset field.
    /// </summary>
    public enum GuiHorizontalAlignment
    {
        Disabled = 0,
        Left = 1,
        Center = 2,
        Right = 3,
    }
}
