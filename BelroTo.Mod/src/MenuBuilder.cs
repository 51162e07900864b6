/*
 * Collects a title and a list of labelled actions, then builds them into a hidden GuiPanel. The
 * panel holds a vertical layout: the title label first, if one was set, then one button per added
 * action in the order they were added. Sizes, colours, text sizes and alignment come from the
 * MenuStyle passed in.
 */
using System;
using System.Collections.Generic;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class MenuBuilder
    {
        private readonly MenuStyle _style;
        /// <summary>
        /// Buttons are kept in insertion order because that order decides both their position and
        /// their hotkey.
        /// </summary>
        private readonly List<Tuple<string, Action>> _buttonsToAdd = new List<Tuple<string, Action>>();
        private string _titleText;
        private bool _titleShown;

        public MenuBuilder(MenuStyle style)
        {
            _style = style;
        }

        public void AddButton(string text, Action action)
        {
            _buttonsToAdd.Add(Tuple.Create(text, action));
        }

        public void SetTitle(string text)
        {
            _titleText = text;
            _titleShown = true;
        }

        public GuiPanel BuildMenu()
        {
            var menu = new GuiPanel();
            menu.BackColor = _style.PanelColor;
            var vBox = new GuiVBoxLayout();
            // The title is added only after SetTitle has been called; otherwise the panel starts
            // directly with the buttons.
            if (_titleShown)
            {
                vBox.AddChild(CreateTitle());
            }

            menu.HorizontalAlignment = _style.HorizontalAlignment;
            menu.VerticalAlignment = _style.VerticalAlignment;

            for (var i = 0; i < _buttonsToAdd.Count; i++)
            {
                var pair = _buttonsToAdd[i];
                var menuButton = new GuiButton(pair.Item1, pair.Item2)
                {
                    Size = new GuiSize(_style.ButtonWidth, _style.ButtonHeight),
                    BackColor = _style.ButtonColor,
                    MouseDownColor = _style.MouseDownButtonColor,
                    MouseOverColor = _style.MouseOverButtonColor,
                    TextSize = _style.ButtonTextSize,
                    HotKey = KeyCode.Alpha1 + i
                };
                vBox.AddChild(menuButton);
            }

            menu.Layout = vBox;
            // The panel is returned hidden, so the caller has to show it.
            menu.Visible = false;
            return menu;
        }

        private GuiLabel CreateTitle()
        {
            return new GuiLabel
            {
                Size = new GuiSize(_style.TitleWidth, _style.TitleHeight),
                Text = _titleText,
                TextSize = _style.TitleTextSize
            };
        }
    }
}
