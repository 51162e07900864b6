/*
 * Builds a header row containing a label, a small separator and a square "X" button that calls the
 * given close action. LabelText replaces the label's text and cannot be read.
 */
using System;

namespace BelroTo.Mod
{
    class PanelHeader : GuiHBoxLayout
    {
        private GuiLabel _label;

        public PanelHeader(Action closeAction, float width = 60f, float height = 10f, 
            string text = "", Func<object> textFunction = null)
        {
            _label = new GuiLabel
            {
                Size = new GuiSize(width, height),
                Text = text,
                TextFunction = textFunction,
                TextSize = 5,
            };
            AddChild(_label);
            AddSeparator(.5f);    // For button alignment
            // Square button whose sides equal the header height, placed after the label.
            AddChild(new GuiButton("X", closeAction)
            {
                TextSize = 16,
                Size = new GuiSize(height, height)
            });
        }

        public string LabelText
        {
            set => _label.Text = value;
        }
    }
}
