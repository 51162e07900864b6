
    /*
     * A yes/no dialog whose constructor builds a fixed 500x300 window holding a title, a message
     * and two buttons. Callers then replace the texts with SetText and SetButtonTexts and attach
     * click handlers through the two setters. Each setter mirrors its button's Click subscriptions
     * in a list, because subscribed handlers cannot be read back from the event; that mirror is
     * what lets a setter replace every handler or just one. Either setter can be called any number
     * of times after construction.
     */
    using System;
    using System.Collections.Generic;

    using BelroTo.Mod.Gui1;
    using BelroTo.Sdk;
    using BelroTo.Sdk.Gui;
    using BelroTo.Sdk.Internals;
namespace BelroTo.Mod
{

    public class ConfirmationView : Control
    {
        /// <summary>
        /// All four controls are created in the constructor, and every method below uses them
        /// without null checks.
        /// </summary>
        private Label Title = null;
        private Label Message = null;
        private Button YesButton = null;
        private Button NoButton = null;

        // A copy of all added event list is kept,
        // so we can remove them later if needed.
        private List<ControlEventHandler> YesButtonEventHandlers = new List<ControlEventHandler>();
        /// <summary>
        /// Through the setters a handler appears at most once in each list: adding one that is
        /// already present first removes it.
        /// </summary>
        private List<ControlEventHandler> NoButtonEventHandlers = new List<ControlEventHandler>();

        public ConfirmationView()
        {
            this.ControlStyle = Appearances.WindowThinBorderWithBar;
            // Child positions are fixed numbers chosen for this size, so changing Size needs the
            // children moved as well.
            this.Size = new Size(500, 300);
            this.ContentMargin = new Padding(0f);
            this.Anchor = AnchorStyle.None;

            this.Title = new Label();
            this.Title.Size = new Size(200, 23);
            this.Title.Position = new Point(152.25f, 262.5f);
            this.Title.Anchor = AnchorStyle.Top;
            this.Title.Text = "CONFIRM";
            this.Title.Font = Appearances.SongStd.Regular(20);
            this.Title.ForeColor = new Color(255, 255, 255, 255);
            this.Title.BackColor = new Color(0, 255, 255, 255);
            this.Title.TextSizing = TextSizing.KipTeTf;
            this.Title.TextAlign = Alignment.TopCenter;
            this.Children.Add(this.Title);

            this.Message = new Label();
            this.Message.Size = new Size(442, 147);
            // The message spans x 31.25 to 473.25, matching the span from the YES button's left
            // edge to the NO button's right edge (323 + 150 = 473).
            this.Message.Position = new Point(31.25f, 86.5f);
            this.Message.Anchor = AnchorStyle.Top;
            this.Message.Text = "Are you sure?";
            this.Message.Font = Appearances.SongStd.Regular(20);
            this.Message.ForeColor = new Color(255, 255, 255, 255);
            this.Message.TextSizing = TextSizing.KipTfTe;
            this.Message.TextAlign = Alignment.MiddleCenter;
            this.Children.Add(this.Message);

            this.YesButton = new Button(Appearances.HudButtonSmall);
            this.YesButton.Size = new Size(150, 53);
            this.YesButton.Position = new Point(31.5f, 28.5f);
            this.YesButton.Anchor = AnchorStyle.Top | AnchorStyle.Left;
            this.YesButton.Text = "YES";
            this.YesButton.Font = Appearances.SongStd.Regular(20);
            this.YesButton.ForeColor = new Color(255, 255, 255, 255);
            this.YesButton.TextSizing = TextSizing.KipTeTf;
            this.YesButton.TextAlign = Alignment.BottomCenter;
            this.Children.Add(this.YesButton);

            this.NoButton = new Button(Appearances.HudButtonSmall);
            this.NoButton.Size = new Size(150, 53);
            this.NoButton.Position = new Point(323, 28.5f);
            this.NoButton.Anchor = AnchorStyle.Top | AnchorStyle.Right;
            this.NoButton.Text = "NO";
            this.NoButton.Font = Appearances.SongStd.Regular(20);
            this.NoButton.ForeColor = new Color(255, 255, 255, 255);
            this.NoButton.TextSizing = TextSizing.KipTeTf;
            this.NoButton.TextAlign = Alignment.BottomCenter;
            this.Children.Add(this.NoButton);
        }

        /// <summary>
        /// With removeAllExisting true every tracked handler is unsubscribed and the new one added;
        /// with false only an existing copy of the same handler is removed first, so it ends up
        /// once and last. A null handler with true just clears all handlers; with false nothing
        /// changes.
        /// </summary>
        public void SetOnYesButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                // Remove all existing event handlers.
                foreach (ControlEventHandler controlEvent in this.YesButtonEventHandlers)
                {
                    // Removal relies on delegate equality, so it unsubscribes exactly the
                    // instances the list recorded.
                    this.YesButton.Click -= controlEvent;
                }

                this.YesButtonEventHandlers.Clear();
            }
            else
            {
                // Try remove the specified handler, while keeping all others.
                if (this.YesButtonEventHandlers.Contains(handler))
                {
                    this.YesButton.Click -= handler;
                    this.YesButtonEventHandlers.Remove(handler);
                }
            }

            // Finally, add the specified handler.
            if (handler != null)
            {
                this.YesButton.Click += handler;
                this.YesButtonEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Same replace-all or replace-one rules as SetOnYesButtonClicked, applied to the NO button
        /// and its own list.
        /// </summary>
        public void SetOnNoButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                // Remove all existing event handlers.
                foreach (ControlEventHandler controlEvent in this.NoButtonEventHandlers)
                {
                    this.NoButton.Click -= controlEvent;
                }
                this.NoButtonEventHandlers.Clear();
            }
            else
            {
                // Try remove the specified handler, while keeping all others.
                if (this.NoButtonEventHandlers.Contains(handler))
                {
                    this.NoButton.Click -= handler;
                    this.NoButtonEventHandlers.Remove(handler);
                }
            }

            // Finally, add the specified handler.
            if (handler != null)
            {
                this.NoButton.Click += handler;
                this.NoButtonEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Only the texts change; label sizes and positions stay as the constructor set them.
        /// </summary>
        public void SetText(string title, string message)
        {
            this.Title.Text = title;
            this.Message.Text = message;
        }
        /// <summary>
        /// Button sizes stay at 150x53 whatever the length of the new captions.
        /// </summary>
        public void SetButtonTexts(string yes, string no)
        {
            this.YesButton.Text = yes;
            this.NoButton.Text = no;
        }
    }
}
