namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// The side of a tab control its tab strip sits on.
    /// </summary>
    public enum TabAlignment
    {
        Top = 0,
        Bottom,
        Left,
        Right,

        // Other spellings used by callers.
        Center = Top,
        Middle = Top,
        CenterLeft = Left,
    }
}
