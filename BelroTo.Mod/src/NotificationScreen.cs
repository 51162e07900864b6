/*
 * Covers the whole UI with a modal message: a chain of nested fill panels ends in a
 * half-transparent black layer holding a NotificationPopup, ShowNotification makes it visible with
 * new text and a stored callback, and a click on the OK button or on the screen hides it and runs
 * that callback.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using System;

namespace BelroTo.Mod
{
    /// <summary>
    /// Displays a message you can click on.
    /// </summary>
    public class NotificationScreen : Control
    {
        NotificationPopup _panel;

        Action _onClosed;

        public NotificationScreen(int depth = 10)
        {
            Size = new Size(UI.Size.X, UI.Size.Y);
            Anchor = AnchorStyle.Left | AnchorStyle.Top | AnchorStyle.Right | AnchorStyle.Bottom;

            {
                Control current = this;
                // With the default depth of 10 the popup sits eleven levels below this control;
                // depth 0 puts the dimmed background and the popup directly on this control.
                for (int i = 0; i < depth; i++)
                {
                    var panel = new Panel();
                    panel.Dock = DockStyle.Fill;
                    current.Children.Add(panel);

                    current = panel;
                }

                _panel = new NotificationPopup();
                _panel.OkButton.Click += sender => OnOkPressed();
                Click += sender => OnOkPressed();

                current.BackColor = Color.Black.Alpha(128);

                current.Children.Add(_panel, Alignment.Center);
            }
           
        }

        public void OnOkPressed()
        {
            Visible = false;
            _onClosed?.Invoke();
        }

        public void ShowNotification(string header, string message, Action onClosed = null)
        {
            Visible = true;
            _onClosed = onClosed;
            _panel.Visible = true;
            _panel.SetText(header, message);
        }
    }
}
