namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// How the parts of a skin are laid out: one inner part (simple or tiled), nine slices, or a
    /// centre with two end caps along one axis.
    /// </summary>
    public enum SkinType
    {
        Simple = 0,
        Tiled,
        SlicedSimple,
        SlicedTiled,
        HorizontallySlicedSimple,
        HorizontallySlicedTiled,
        VerticallySlicedSimple,
        VerticallySlicedTiled,

        // Other spellings used by callers, by the parts their skins set.
        Stretched = Simple,
        Background = Simple,
        Scalebox = Simple,
        Sliced = SlicedSimple,
        SolidBackground = SlicedSimple,
        HorizontalBottomAttached = SlicedSimple,
        Models = SlicedSimple,
        I = HorizontallySlicedSimple,
        Fancy = VerticallySlicedSimple,
    }
}
