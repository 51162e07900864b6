namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// How a flow layout sizes each child along one axis: None keeps the child's own size, Full,
    /// Half and Third give it that share of the display area, Distribute splits the area among the
    /// visible children.
    /// </summary>
    public enum DimensionTransform
    {
        None = 0,
        Full,
        Half,
        Third,
        Distribute,

        // Other spellings used by callers: the child keeps its own size.
        Static = None,
        Manual = None,
        Fixed = None,
        Set = None,
        Auto = None,
        Calc = None,
        Fit = None,
        Clamp = None,
        ShrinkWrap = None,
        KeepChildWidthConstant = None,
        VerticalOnly = None,
        Height = None,

        // Other spellings used by callers: the child takes the whole display area.
        Fill = Full,
        FillSpace = Full,
        PreferFlow = Full,
        AfterFill = Full,
        Parent = Full,
        ScaleToParent = Full,
        ScaleToFill = Full,
        RelativeScaling = Full,
        Match = Full,
        Width = Full,
        All = Full,
    }
}
