namespace BelroTo.Mod
{
    /// <summary>
    /// Which corner of a layout its Position names. Y grows upwards, so BottomLeft (0, the default)
    /// lays the children out above Position and TopLeft below it.
    /// </summary>
    public enum GuiLayoutPositionCorner
    {
        BottomLeft = 0,
        TopLeft = 1
    }
}
