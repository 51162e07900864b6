/*
 * Holds shared GUI colors and factory helpers that give buttons and labels a consistent look.
 * CreateButton sizes a button and then applies the default button colors, while CreateLabel only
 * sets text, size and text size.
 */
using System;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class GuiDefaultStyle
    {
        public static readonly GuiColor TransparentPanelBackground = new GuiColor(0x88D3D3D3u);
        public static readonly GuiColor ButtonMouseOver = GuiColor.LightGreen;
        public static readonly GuiColor ButtonMouseDown = GuiColor.Green;
        public static readonly GuiColor ButtonColor = GuiColor.LightGray;
        public static readonly GuiColor SelectedElement = GuiColor.DarkGreen;

        /// <summary>
        /// Overwrites all four state colors, so colors set on the button earlier are replaced.
        /// </summary>
        public static void ApplyDefaultStyleToButton(GuiButton button)
        {
            button.BackColor = ButtonColor;
            button.MouseOverColor = ButtonMouseOver;
            button.MouseDownColor = ButtonMouseDown;
            button.SelectedColor = SelectedElement;
        }

        public static GuiButton CreateButton(String text, Action action = null, float width = 12, float height = 5, float textSize = 1.1f)
        {
            var button = new GuiButton(text, action)
            {
                Size = new GuiSize(width, height),
                TextSize = textSize
            };
            ApplyDefaultStyleToButton(button);
            return button;
        }
        /// <summary>
        /// Unlike CreateButton, no style colors are applied here, so the label keeps its own
        /// default colors.
        /// </summary>
        public static GuiLabel CreateLabel(String text, float width = 15, float height = 5, float textSize = 1.5f)
        {
            var button = new GuiLabel
            {
                Text = text,
                TextSize = textSize,
                Size = new GuiSize(width, height)
            };
            return button;
        }
    }
}
