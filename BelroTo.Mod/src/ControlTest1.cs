/*
 * Builds a fixed-layout window with three buttons and a label, each configured with hard-coded
 * size, position, anchor, font and colors and added to Children in the constructor. Three setter
 * methods attach click handlers to the buttons and record each one in a per-button list, which is
 * the only record the setters consult when detaching. Every setter runs the same sequence: first
 * drop old tracked handlers, either all of them or only an earlier copy of the given one, then
 * subscribe and record the new handler unless it is null.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Gui;
using Color = BelroTo.Sdk.Color;
namespace BelroTo.Mod
{
    using System.Collections.Generic;
    using static global::BelroTo.Mod.Gui1.Appearances;

    /// <summary>
    /// Sample window with three buttons and a label. Each button keeps a list of its handlers so
    /// they can later be detached.
    /// </summary>
    public class ControlTest1: Control
    {
        private Button button;
        private Label label;
        private Button button2;
        private Button button3;

        /// <summary>
        /// Each list mirrors the handlers the matching setter has added to that button's Click
        /// event; because a repeated handler is removed before being re-added, a handler appears at
        /// most once in its list.
        /// </summary>
        private List<ControlEventHandler> buttonEventHandlers = new List<ControlEventHandler>();
        private List<ControlEventHandler> button2EventHandlers = new List<ControlEventHandler>();
        private List<ControlEventHandler> button3EventHandlers = new List<ControlEventHandler>();

        
        public ControlTest1()
        { 
            ControlStyle = WindowThinBorderWithBar;
            Size = new Size(532f, 379.803f);
            ContentMargin = new Padding(0f);
            Anchor = AnchorStyle.Bottom | AnchorStyle.Left;
            // Only this button uses the default appearance; button2 and button3 share the
            // HudButtonSmall appearance.
            button = new Button(DefaultAppearances.Button)
            {
                Size = new Size(34.18f, 20f),
                Position = new Point(151.16f, 43.303f),
                Anchor = AnchorStyle.Top,
                Text = "Button",
                Font = SongStd.Regular(12f),
                ForeColor = new Color(byte.MaxValue, 0, 0, 0),
                TextSizing = TextSizing.AutoSize,
                TextAlign = Alignment.MiddleCenter
            };
            Children.Add(button);
            label = new Label
            {
                Size = new Size(33f, 60f),
                Position = new Point(250.25f, 145.303f),
                Anchor = AnchorStyle.Top,
                Text = "Label",
                Font = SongStd.Regular(24f),
                ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
                BackColor = new Color(0, byte.MaxValue, byte.MaxValue, byte.MaxValue),
                TextSizing = TextSizing.AutoSize,
                TextAlign = Alignment.TopCenter
            };
            Children.Add(label);
            button2 = new Button(HudButtonSmall)
            {
                Size = new Size(134f, 60f),
                Position = new Point(398.5f, 108f),
                Anchor = AnchorStyle.Bottom | AnchorStyle.Left,
                Text = "Button2",
                Font = SongStd.Regular(12f),
                ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
                TextSizing = TextSizing.AutoSize,
                TextAlign = Alignment.MiddleCenter
            };
            Children.Add(button2);
            button3 = new Button(HudButtonSmall)
            {
                Size = new Size(239f, 60f),
                Position = new Point(161f, 0f),
                Anchor = AnchorStyle.Bottom | AnchorStyle.Right,
                Text = "Button3",
                Font = SongStd.Regular(12f),
                ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
                TextSizing = TextSizing.AutoSize,
                TextAlign = Alignment.MiddleCenter
            };
            Children.Add(button3);

        }

        /// <summary>
        /// With removeAllExisting, every tracked handler is detached first. Otherwise only an
        /// earlier copy of this handler is removed, which avoids a double subscription. Passing
        /// null with the default flag just clears all handlers.
        /// </summary>
        public void SetOnbuttonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            // With the default flag, calling the setter repeatedly leaves at most one tracked
            // handler on the button, the most recent non-null one.
            if (removeAllExisting)
            {
                // Only handlers added through this method are tracked, so handlers attached to
                // button.Click directly are left in place.
                foreach (var existingHandler in this.buttonEventHandlers)
                {
                    this.button.Click -= existingHandler;
                }

                // Clearing after detaching keeps the list equal to the live subscriptions, so a
                // later call does not try to detach handlers that are already gone.
                this.buttonEventHandlers.Clear();
            }
            else if (this.buttonEventHandlers.Contains(handler))
            {
                // Example: calling with handler H and false twice: the first call adds H, giving
                // the list [H]; the second finds H, detaches it and then re-adds it, so Click
                // still holds H once and the list is still [H].
                this.button.Click -= handler;
                this.buttonEventHandlers.Remove(handler);
            }

            // A null handler skips this block, so only the removal step above takes effect.
            if (handler != null)
            {
                this.button.Click += handler;
                // Recording the handler here is what lets a later call with removeAllExisting
                // detach it.
                this.buttonEventHandlers.Add(handler);
            }
        }
        
        /// <summary>
        /// Same handler rules as SetOnbuttonClicked, applied to button2.
        /// </summary>
        public void SetOnbutton2Clicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                // Detaches only handlers tracked in button2EventHandlers; handlers attached to
                // button2.Click directly stay.
                foreach (var existingHandler in this.button2EventHandlers)
                {
                    this.button2.Click -= existingHandler;
                }

                // Keeps the tracking list in step with button2's live subscriptions.
                this.button2EventHandlers.Clear();
            }
            else if (this.button2EventHandlers.Contains(handler))
            {
                // Removing the earlier copy before the re-add below keeps button2 from invoking
                // the same handler twice per click.
                this.button2.Click -= handler;
                this.button2EventHandlers.Remove(handler);
            }

            // With null, only the removal step has effect, so passing null with the default flag
            // clears button2's tracked handlers.
            if (handler != null)
            {
                this.button2.Click += handler;
                this.button2EventHandlers.Add(handler);
            }
        }
        
        /// <summary>
        /// Same handler rules as SetOnbuttonClicked, applied to button3.
        /// </summary>
        public void SetOnbutton3Clicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                // Detaches only handlers tracked in button3EventHandlers; handlers attached to
                // button3.Click directly stay.
                foreach (var existingHandler in this.button3EventHandlers)
                {
                    this.button3.Click -= existingHandler;
                }

                // Keeps the tracking list in step with button3's live subscriptions.
                this.button3EventHandlers.Clear();
            }
            else if (this.button3EventHandlers.Contains(handler))
            {
                // Removing the earlier copy before the re-add below keeps button3 from invoking
                // the same handler twice per click.
                this.button3.Click -= handler;
                this.button3EventHandlers.Remove(handler);
            }

            if (handler != null)
            {
                this.button3.Click += handler;
                // The list entry pairs with the subscription above, so a later setter call can
                // detach it.
                this.button3EventHandlers.Add(handler);
            }
        }

        
    }
}
