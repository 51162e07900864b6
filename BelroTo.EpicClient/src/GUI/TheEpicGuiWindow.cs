/*
 * Centred window that hosts at most one panel, created from a type. ChangeMenu swaps that panel
 * and then calls Recreate, which shows and centres the window while a panel is present and hides
 * it otherwise.
 */
using System;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui
{
    internal class TheEpicGuiWindow : TheEpicGuiPanel
    {
        private TheEpicGuiPanel _window;
        public bool IsActive => _window != null;

        public TheEpicGuiWindow()
        {
            Anchor = AnchorStyle.None;
            Dock = DockStyle.None;
            _window = null;
            AutoScroll = true;
            Recreate();
        }

        public override void Recreate()
        {
            if (IsActive)
            {
                Visible = Enabled = true;
                // Width is fixed at 800 and height is at least 100; a 60-high child gives a
                // 100-high window.
                Size = new Size(800f, Math.Max(100f, _window?.Size.Height ?? 0));
                // Centres on the UI: on 1920 × 1080 with height 300, the position is (560, 390).
                Position = new Point((Sdk.Internals.UI.Size.X - Size.Width) / 2f, (Sdk.Internals.UI.Size.Y - Size.Height) / 2f);
            }
            else
            {
                Visible = Enabled = false;
            }
        }

        public override void Destroy()
        {
        }


        /// <summary>
        /// panelType must derive from TheEpicGuiPanel and have a public parameterless constructor,
        /// or the cast or CreateInstance throws. Passing null closes the current panel.
        /// </summary>
        public void ChangeMenu(Type panelType)
        {
            if (_window != null)
            {
                _window.Destroy();
                _window.Enabled = false;
                Children.Remove(_window);
                _window = null;
            }

            if (panelType != null)
            {
                _window = (TheEpicGuiPanel) Activator.CreateInstance(panelType);
                Children.Add(_window);
            }

            // Recreate runs after the swap so visibility and size follow the new panel.
            Recreate();
            Invalidate(true);
        }
    }
}
