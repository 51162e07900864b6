namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// The parent edge a control is docked to. Docked controls take their place in child order,
    /// each from the area the earlier ones left; Fill (or Center) takes all of what is left, in the
    /// centre of the docked edges.
    /// </summary>
    public enum DockStyle
    {
        None = 0,
        Top,
        Bottom,
        Left,
        Right,
        Fill,

        // Other spellings used by callers.
        Custom = None,
        Center = Fill,
        Centre = Fill,
    }
}
