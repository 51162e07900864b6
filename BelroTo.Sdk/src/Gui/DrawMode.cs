namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// Normal builds the default control for each item; Custom first asks the DrawItem handler for
    /// one.
    /// </summary>
    public enum DrawMode
    {
        Normal = 0,
        Custom,

        // Other spellings used by callers.
        OwnerDrawFixed = Custom,
        OwnerDrawVariable = Custom,
        OwnertDrawVariable = Custom,
        OwnerDrawn = Custom,
    }
}
