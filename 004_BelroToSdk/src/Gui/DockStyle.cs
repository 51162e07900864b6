namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// The parent edge a control is docked to. Docked controls take their place in child order,
    /// each from the area the earlier ones left; Fill takes all of what is left and Center keeps the
    /// control's size, centred in it.
    /// </summary>
    public enum DockStyle
    {
        None = 0,
        Top,
        Bottom,
        Left,
        Right,
        Fill,
        Center,

        // Other spellings used by callers.
        Custom = None,
        Centre = Center,
    }
}
