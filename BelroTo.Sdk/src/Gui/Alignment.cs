using System;

namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// Horizontal and vertical placement flags; a full alignment is one of each, e.g. MiddleLeft.
    /// </summary>
    [Flags]
    public enum Alignment
    {
        None = 0,

        Left = 1,
        Center = 2,
        Right = 4,
        Horizontal = Left | Center | Right,

        Top = 8,
        Middle = 16,
        Bottom = 32,
        Vertical = Top | Middle | Bottom,

        TopLeft = Top | Left,
        TopCenter = Top | Center,
        TopRight = Top | Right,
        MiddleLeft = Middle | Left,
        MiddleCenter = Middle | Center,
        MiddleRight = Middle | Right,
        BottomLeft = Bottom | Left,
        BottomCenter = Bottom | Center,
        BottomRight = Bottom | Right,

        /// <summary>Not a placement: no horizontal or vertical flag is set by it.</summary>
        Wide = 64,
        /// <summary>Not a placement: no horizontal or vertical flag is set by it.</summary>
        Fit = 128,

        // Other spellings used by callers.
        Centre = Center,
        CenterX = Center,
        Upper = Top,
        CenterY = Middle,
        CenterV = Middle,
        VAlignCenter = Middle,
        TOP_LEFT = TopLeft,
        RightTop = TopRight,
        CenterLeft = MiddleLeft,
        VCenter_Left = MiddleLeft,
        MIDDLE_LEFT = MiddleLeft,
        CenterMiddle = MiddleCenter,
        MiddleCentre = MiddleCenter,
        MIDDLE_CENTER = MiddleCenter,
        VCenter_HCenter = MiddleCenter,
        CenterRight = MiddleRight,
        LeftBottom = BottomLeft,
        RightBottom = BottomRight,
    }
}
