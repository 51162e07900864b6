/*
 * A fixed 730 by 40 panel that holds the selected menu action and passes a clicked MenuAction on
 * to the subscribers of its Action event.
 */
using System;
using BelroTo.Sdk.Gui;

namespace BelroTo.Mod.GameModes.SequentialBattle.Client.Gui
{
    class MenuBar : Panel
    {
        private readonly Label _buttonScoreboard;
        private MenuAction? _selected;

        public MenuBar()
        {
            Size = new Size(730, 40);
        }

        public MenuAction? Selected
        {
            get
            {
                return _selected;
            }

            set
            {
                _selected = value;
            }
        }

        private void OnButtonClicked(MenuAction action)
        {
            // This checks for subscribers first, because invoking an event that has no handlers
            // would throw a NullReferenceException.
            if (Action != null)
                Action(this, action);
        }

        public event EventHandler<MenuAction> Action;
    }
}
