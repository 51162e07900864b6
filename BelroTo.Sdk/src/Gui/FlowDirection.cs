namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// The order in which a flow layout places its children; the NoWrap variants keep them in one
    /// row or column.
    /// </summary>
    public enum FlowDirection
    {
        LeftToRight = 0,
        RightToLeft,
        TopDown,
        BottomUp,
        LeftToRightNoWrap,
        RightToLeftNoWrap,
        TopDownNoWrap,
        BottomUpNoWrap,
        CenterHorizontal,

        // Other spellings used by callers.
        Left = LeftToRight,
        LeftRight = LeftToRight,
        Horizontal = LeftToRight,
        LeftRightTopBottom = LeftToRight,
        LeftToRightBottomToTop = LeftToRight,
        Top = TopDown,
        TopToBottom = TopDown,
        UpToDown = TopDown,
        Down = TopDown,
        Vertical = TopDown,
        TopBottomLeftRight = TopDown,
        UserDefinedCenter = CenterHorizontal,
    }
}
