/*
 * Shows a label next to or above a text box and exposes the box's text as a typed Value. The value
 * is a string, int or float, chosen by checking the type parameter at runtime. Writing stores the
 * value's ToString text. Reading any other type throws.
 */
using System;

namespace BelroTo.Mod
{
    internal class GuiInputElement<TValueType> : GuiPanel
    {
        private GuiTextBox _textBox;

        public GuiInputElement(LayoutDirection direction, string text, string defaultVal)
        {
            GuiAbstractBoxLayout layout;
            if (direction == LayoutDirection.Horizontal)
            {
                layout = new GuiHBoxLayout();
            }
            else
            {
                layout = new GuiVBoxLayout();
            }
            // The label comes first, so it sits left of or above the text box.
            layout.AddChild(GuiDefaultStyle.CreateLabel(text, 15, 5));

            _textBox = new GuiTextBox(defaultVal)
            {
                Size = new GuiSize(15, 5),
                TextSize = 1.5f
            };
            layout.AddChild(_textBox);

            // Assigned after both children are added, and the Layout setter then binds the layout
            // to this panel.
            Layout = layout;
        }

        public TValueType Value
        {
            get
            {
                if (typeof(TValueType) == typeof(string))
                {
                    // Casting through object is needed because the generic type cannot convert
                    // directly from string.
                    return (TValueType)(object)_textBox.Value;
                }

                if (typeof(TValueType) == typeof(int))
                {
                    // Empty or non-numeric text gives 0, as the other numeric fields read theirs
                    // (TryParse leaves 0 on failure); the text is read in the current culture.
                    Int32.TryParse(_textBox.Value, out int intValue);
                    return (TValueType)(object)intValue;
                }

                if (typeof(TValueType) == typeof(float))
                {
                    Single.TryParse(_textBox.Value, out float floatValue);
                    return (TValueType)(object)floatValue;
                }

                // Only reading fails for other types; the setter accepts any type through
                // ToString.
                throw new InvalidOperationException($"{typeof(TValueType)}is not supported");
            }
            // ToString and TryParse both use the current culture, so a float written here reads
            // back the same way in that culture.
            set => _textBox.Value = value.ToString();
        }
    }
}
