/*
 * Builds a bottom-anchored window strip holding four tab buttons in a row, and lets callers
 * relabel, hide, highlight and wire click handlers to them. The constructor creates the buttons
 * and adds them as children, and every later method works on those four fields. Each button has
 * its own handler list that mirrors what is attached to its Click event, so the setters can detach
 * handlers again. Callers typically call SetupTabs to choose the visible tabs, SetOn…Clicked to
 * attach actions, and SetTabSelected to mark the active one.
 */
using BelroTo.Mod.Gui1;
using BelroTo.Sdk.Gui;

namespace BelroTo.Mod
{
    public class ClanTabContainerView : Control
    {
        private Button BrowserButton;
        private Button Tab2Button;
        private Button Tab3Button;
        private Button Tab4Button;

        public ClanTabContainerView()
        {
            ControlStyle = Appearances.WindowThinBorderWithBar;
            // Fixed design size. The buttons sit at y 580.316 with height 53 and end at 633.316,
            // which leaves 4.5 units below them inside the 637.816 height.
            Size = new Size(1024.176f, 637.816f);
            ContentMargin = new Padding(0);
            Anchor = AnchorStyle.Bottom | AnchorStyle.Left | AnchorStyle.Right;

            // X positions 3.5, 153.5, 303.5 and 453.5 step by the 150 button width, so the four
            // tabs sit edge to edge. Text and font set here are only initial values: SetupTabs
            // replaces the labels of the last three, and SetTabSelected replaces every font.
            BrowserButton = new Button(Appearances.HudButtonSmall)
            {
                Size = new Size(150, 53),
                Position = new Point(3.5f, 580.316f),
                Anchor = AnchorStyle.Top | AnchorStyle.Left,
                Text = "BROWSE",
                Font = Appearances.SongStd.Regular(20),
                ForeColor = new global::BelroTo.Sdk.Color(255, 255, 255, 255),
                TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Fixed,
                TextAlign = Alignment.Upper | Alignment.Right
            };
            
            Children.Add(BrowserButton);

            Tab2Button = new Button(Appearances.HudButtonSmall)
            {
                Size = new Size(150, 53),
                Position = new Point(153.5f, 580.316f),
                Anchor = AnchorStyle.Top | AnchorStyle.Left,
                Text = "CREATE",
                Font = Appearances.SongStd.Regular(20),
                ForeColor = new global::BelroTo.Sdk.Color(255, 255, 255, 255),
                TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Fixed,
                TextAlign = Alignment.Upper | Alignment.Right
            };

            Children.Add(Tab2Button);

            Tab3Button = new Button(Appearances.HudButtonSmall)
            {
                Size = new Size(150, 53),
                Position = new Point(303.5f, 580.316f),
                Anchor = AnchorStyle.Top | AnchorStyle.Left,
                Text = "EDIT CLAN",
                Font = Appearances.SongStd.Regular(20),
                ForeColor = new global::BelroTo.Sdk.Color(255, 255, 255, 255),
                TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Fixed,
                TextAlign = Alignment.Upper | Alignment.Right
            };

            Children.Add(Tab3Button);

            Tab4Button = new Button(Appearances.HudButtonSmall)
            {
                Size = new Size(150, 53),
                Position = new Point(453.5f, 580.316f),
                Anchor = AnchorStyle.Top | AnchorStyle.Left,
                Text = "MESSAGES",
                Font = Appearances.SongStd.Regular(20),
                ForeColor = new global::BelroTo.Sdk.Color(255, 255, 255, 255),
                TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Fixed,
                TextAlign = Alignment.Upper | Alignment.Right
            };

            Children.Add(Tab4Button);
        }


        /// <summary>
        /// Records each handler this class attached to BrowserButton.Click, because the event
        /// cannot be enumerated from outside to detach them later.
        /// </summary>
        private System.Collections.Generic.List<ControlEventHandler> BrowserButtonEventHandlers = new System.Collections.Generic.List<ControlEventHandler>();

        /// <summary>
        /// With removeAllExisting true (the default), every recorded handler is detached first, so
        /// the new handler becomes the only one; passing null then just clears the button. With
        /// false, an already recorded handler is detached and re-attached, so it never runs twice
        /// per click, and the other handlers stay attached. A null handler is never attached or
        /// recorded.
        /// </summary>
        public void SetOnBrowserButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting == true)
            {
                // Each recorded delegate is removed from the event before the list is cleared, so
                // the list and the event stay in step.
                foreach (var e in BrowserButtonEventHandlers)
                    BrowserButton.Click -= e;

                BrowserButtonEventHandlers.Clear();
            }
            else if (BrowserButtonEventHandlers.Contains(handler))
            {
                BrowserButton.Click -= handler;
                BrowserButtonEventHandlers.Remove(handler);
            }

            if(handler != null)
            {
                BrowserButton.Click += handler;
                BrowserButtonEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Same bookkeeping as BrowserButtonEventHandlers, for Tab2Button.
        /// </summary>
        private System.Collections.Generic.List<ControlEventHandler> Tab2ButtonEventHandlers = new System.Collections.Generic.List<ControlEventHandler>();

        /// <summary>
        /// Same rules as SetOnBrowserButtonClicked, applied to Tab2Button.
        /// </summary>
        public void SetOnTab2ButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting == true)
            {
                foreach (var e in Tab2ButtonEventHandlers)
                    Tab2Button.Click -= e;

                Tab2ButtonEventHandlers.Clear();
            }
            else if (Tab2ButtonEventHandlers.Contains(handler))
            {
                Tab2Button.Click -= handler;
                Tab2ButtonEventHandlers.Remove(handler);
            }

            if (handler != null)
            {
                Tab2Button.Click += handler;
                Tab2ButtonEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Same bookkeeping as BrowserButtonEventHandlers, for Tab3Button.
        /// </summary>
        private System.Collections.Generic.List<ControlEventHandler> Tab3ButtonEventHandlers = new System.Collections.Generic.List<ControlEventHandler>();

        /// <summary>
        /// Same rules as SetOnBrowserButtonClicked, applied to Tab3Button.
        /// </summary>
        public void SetOnTab3ButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting == true)
            {
                foreach (var e in Tab3ButtonEventHandlers)
                    Tab3Button.Click -= e;

                Tab3ButtonEventHandlers.Clear();
            }
            else if (Tab3ButtonEventHandlers.Contains(handler))
            {
                Tab3Button.Click -= handler;
                Tab3ButtonEventHandlers.Remove(handler);
            }

            if (handler != null)
            {
                Tab3Button.Click += handler;
                Tab3ButtonEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Same bookkeeping as BrowserButtonEventHandlers, for Tab4Button.
        /// </summary>
        private System.Collections.Generic.List<ControlEventHandler> Tab4ButtonEventHandlers = new System.Collections.Generic.List<ControlEventHandler>();

        /// <summary>
        /// Same rules as SetOnBrowserButtonClicked, applied to Tab4Button.
        /// </summary>
        public void SetOnTab4ButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting == true)
            {
                foreach (var e in Tab4ButtonEventHandlers)
                    Tab4Button.Click -= e;

                Tab4ButtonEventHandlers.Clear();
            }
            else if (Tab4ButtonEventHandlers.Contains(handler))
            {
                Tab4Button.Click -= handler;
                Tab4ButtonEventHandlers.Remove(handler);
            }

            if (handler != null)
            {
                Tab4Button.Click += handler;
                Tab4ButtonEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Overwrites the constructor labels of the last three tabs. A null or empty label hides
        /// that tab, so SetupTabs("CREATE") shows only BrowserButton and Tab2Button. With no
        /// arguments, only BrowserButton stays visible.
        /// </summary>
        public void SetupTabs(string tab2 = "", string tab3 = "", string tab4 = "")
        {
            // Shows BrowserButton again, undoing any earlier HideBrowseButton call.
            BrowserButton.Visible = true;
            // Labels are assigned even when empty, so a hidden tab keeps no stale text from
            // before.
            Tab2Button.Text = tab2;
            Tab3Button.Text = tab3;
            Tab4Button.Text = tab4;

            Tab2Button.Visible = !string.IsNullOrEmpty(tab2);
            Tab3Button.Visible = !string.IsNullOrEmpty(tab3);
            Tab4Button.Visible = !string.IsNullOrEmpty(tab4);
        }

        /// <summary>
        /// Lasts until the next SetupTabs call.
        /// </summary>
        public void HideBrowseButton()
        {
            BrowserButton.Visible = false;
        }

        /// <summary>
        /// Index 0 to 3 picks BrowserButton, Tab2Button, Tab3Button or Tab4Button. Any other value,
        /// such as -1, leaves every tab in the unselected style.
        /// </summary>
        public void SetTabSelected(int index)
        {
            // The selected tab gets bold 25 and the others regular 20, both multiplied by
            // BrowserButton.ScaleFactor; with a factor of 1.5 that gives 37.5 against 30.
            BrowserButton.Font = index == 0 ? Appearances.SongStd.Bold(25 * BrowserButton.ScaleFactor) : Appearances.SongStd.Regular(20 * BrowserButton.ScaleFactor);
            Tab2Button.Font = index == 1 ? Appearances.SongStd.Bold(25 * BrowserButton.ScaleFactor) : Appearances.SongStd.Regular(20 * BrowserButton.ScaleFactor);
            Tab3Button.Font = index == 2 ? Appearances.SongStd.Bold(25 * BrowserButton.ScaleFactor) : Appearances.SongStd.Regular(20 * BrowserButton.ScaleFactor);
            Tab4Button.Font = index == 3 ? Appearances.SongStd.Bold(25 * BrowserButton.ScaleFactor) : Appearances.SongStd.Regular(20 * BrowserButton.ScaleFactor);

            // The selected tab grows to 70 tall against 53 for the rest, scaled the same way.
            // Every tab takes its width from BrowserButton, and a button's position does not
            // change, so the extra height extends below the others.
            BrowserButton.Size = index == 0 ? new Size(BrowserButton.Size.Width, 70 * BrowserButton.ScaleFactor) : new Size(BrowserButton.Size.Width, 53 * BrowserButton.ScaleFactor);
            Tab2Button.Size = index == 1 ? new Size(BrowserButton.Size.Width, 70 * BrowserButton.ScaleFactor) : new Size(BrowserButton.Size.Width, 53 * BrowserButton.ScaleFactor);
            Tab3Button.Size = index == 2 ? new Size(BrowserButton.Size.Width, 70 * BrowserButton.ScaleFactor) : new Size(BrowserButton.Size.Width, 53 * BrowserButton.ScaleFactor);
            Tab4Button.Size = index == 3 ? new Size(BrowserButton.Size.Width, 70 * BrowserButton.ScaleFactor) : new Size(BrowserButton.Size.Width, 53 * BrowserButton.ScaleFactor);
        }
    }
}
