using System;

namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// The parent edges a control keeps its distance to when the parent is resized. Anchored to
    /// both edges of an axis it stretches; anchored to neither it keeps its relative centre.
    /// </summary>
    [Flags]
    public enum AnchorStyle
    {
        None = 0,
        Top = 1,
        Bottom = 2,
        Left = 4,
        Right = 8,
        All = Top | Bottom | Left | Right,

        TopLeft = Top | Left,
        TopRight = Top | Right,
        BottomLeft = Bottom | Left,
        BottomRight = Bottom | Right,
        Horizontal = Left | Right,
        Vertical = Top | Bottom,
        LeftRightTop = Top | Left | Right,
        BottomLeftRight = Bottom | Left | Right,

        // Other spellings used by callers; "Center" and "Middle" name an axis with no anchor.
        NONE = None,
        Unspecified = None,
        Center = None,
        CenterHorizontal = None,
        CenterVertical = None,
        MiddleCenter = None,
        TOP = Top,
        TopCenter = Top,
        UpperMiddle = Top,
        BOTTOM = Bottom,
        BottomCenter = Bottom,
        LEFT = Left,
        MiddleLeft = Left,
        MiddleRight = Right,
        UpperLeft = TopLeft,
        UpperRight = TopRight,
        TopHorizontal = LeftRightTop,
        LeftRightBottom = BottomLeftRight,
        Whole = All,
        Fill = All,
    }
}
