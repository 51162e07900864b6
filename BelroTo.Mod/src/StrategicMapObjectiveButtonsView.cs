/*
 * Builds a fixed-size strip of three HUD buttons for a strategic map objective: two half-width
 * buttons side by side, and a third full-width button that covers the same area. Each button keeps
 * a list of the click handlers this class has attached to it, so callers can replace or add
 * handlers without keeping references to earlier ones. The text setters also control visibility,
 * so a caller picks which buttons appear by giving them a label or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Gui1;

namespace BelroTo.Mod
{
    public class StrategicMapObjectiveButtonsView : Control
    {
        private Button ActionButton1;
        private Button ActionButton2;
        private Button ActionButton3;

        /// <summary>
        /// Each list holds exactly the handlers this class attached to the matching button's Click
        /// event, because the event itself cannot be enumerated from here; handlers attached to the
        /// button in any other way are not tracked or removed.
        /// </summary>
        private List<ControlEventHandler> ActionButton1EventHandlers = new List<ControlEventHandler>();
        private List<ControlEventHandler> ActionButton2EventHandlers = new List<ControlEventHandler>();
        private List<ControlEventHandler> ActionButton3EventHandlers = new List<ControlEventHandler>();

        public StrategicMapObjectiveButtonsView()
        {
            ControlStyle = null;
            // The width is the right edge of the second button: its x of 194.965 plus its width of
            // 189 gives 383.965, leaving a gap of 5.965 between the pair.
            Size = new Size(383.965f, 53.374f);
            ContentMargin = new Padding(0);
            Anchor = AnchorStyle.None;

            //ACTION BTN 1
            ActionButton1 = new Button(Appearances.HudButtonSmall)
            {
                Size = new Size(189, 54),
                Position = new Point(0, 0),
                Anchor = AnchorStyle.Left | AnchorStyle.Top,
                Text = "ATTACK",
                Font = Appearances.SongStd.Regular(20),
                ForeColor = new Color(255, 255, 255),
                TextSizing = Sdk.Internals.TextSizing.AutoFit,
                TextAlign = Alignment.CenterMiddle
            };
            Children.Add(ActionButton1);

            ActionButton2 = new Button(Appearances.HudButtonSmall)
            {
                Size = new Size(189, 54),
                Position = new Point(194.965f, 0),
                Anchor = AnchorStyle.Right | AnchorStyle.Top,
                Text = "DEFEND",
                Font = Appearances.SongStd.Regular(20),
                ForeColor = new Color(255, 255, 255),
                TextSizing = Sdk.Internals.TextSizing.AutoFit,
                TextAlign = Alignment.CenterMiddle
            };
            Children.Add(ActionButton2);

            ActionButton3 = new Button(Appearances.HudButtonSmall)
            {
                Size = new Size(384, 54),
                Position = new Point(-0.0175f, 0),
                Anchor = AnchorStyle.Top,
                Text = "ATTACK",
                Font = Appearances.SongStd.Regular(20),
                ForeColor = new Color(255, 255, 255),
                TextSizing = Sdk.Internals.TextSizing.AutoFit,
                TextAlign = Alignment.CenterMiddle
            };
            Children.Add(ActionButton3);
        }

        /// <summary>
        /// By default, every tracked handler is detached first, so the given handler becomes the
        /// only one; passing null this way clears all handlers. With removeAllExisting false, only
        /// an earlier copy of the same handler is removed, so repeating the call never attaches it
        /// twice.
        /// </summary>
        public void SetOnActionButton1Clicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var h in ActionButton1EventHandlers)
                {
                    ActionButton1.Click -= h;
                }

                ActionButton1EventHandlers.Clear();
            }
            else
            {
                if (ActionButton1EventHandlers.Contains(handler))
                {
                    ActionButton1.Click -= handler;
                    ActionButton1EventHandlers.Remove(handler);
                }
            }

            if (handler != null)
            {
                ActionButton1.Click += handler;
                ActionButton1EventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Works the same way as SetOnActionButton1Clicked, but for the second button and its own
        /// handler list.
        /// </summary>
        public void SetOnActionButton2Clicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var h in ActionButton2EventHandlers)
                {
                    ActionButton2.Click -= h;
                }

                ActionButton2EventHandlers.Clear();
            }
            else
            {
                if (ActionButton2EventHandlers.Contains(handler))
                {
                    ActionButton2.Click -= handler;
                    ActionButton2EventHandlers.Remove(handler);
                }
            }

            if (handler != null)
            {
                ActionButton2.Click += handler;
                ActionButton2EventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Works the same way as SetOnActionButton1Clicked, but for the wide third button and its
        /// own handler list.
        /// </summary>
        public void SetOnActionButton3Clicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var h in ActionButton3EventHandlers)
                {
                    ActionButton3.Click -= h;
                }

                ActionButton3EventHandlers.Clear();
            }
            else
            {
                if (ActionButton3EventHandlers.Contains(handler))
                {
                    ActionButton3.Click -= handler;
                    ActionButton3EventHandlers.Remove(handler);
                }
            }

            if (handler != null)
            {
                ActionButton3.Click += handler;
                ActionButton3EventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Null or empty text hides the button and any other text shows it, so
        /// SetActionButton1Text("") hides it and SetActionButton1Text("DEFEND") shows it with that
        /// label.
        /// </summary>
        public void SetActionButton1Text(string text)
        {
            ActionButton1.Text = text;
            ActionButton1.Visible = !String.IsNullOrEmpty(text);
        }

        /// <summary>
        /// Shows or hides the second button by the same rule as SetActionButton1Text.
        /// </summary>
        public void SetActionButton2Text(string text)
        {
            ActionButton2.Text = text;
            ActionButton2.Visible = !String.IsNullOrEmpty(text);
        }

        /// <summary>
        /// Shows or hides the wide button by the same rule as SetActionButton1Text.
        /// </summary>
        public void SetActionButton3Text(string text)
        {
            ActionButton3.Text = text;
            ActionButton3.Visible = !String.IsNullOrEmpty(text);
        }
    }
}
