namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// How many items of a list can be selected at once.
    /// </summary>
    public enum SelectionMode
    {
        None = 0,
        One,
        MultiSimple,

        // Other spellings used by callers.
        SelectOne = One,
    }
}
