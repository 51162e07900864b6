/*
 * Builds a fixed-size notification panel with a title, a join button and a message label, and
 * re-anchors it to the UI's right edge on every visible frame. Callers attach the join action
 * through SetOnJoinButtonClicked, which records each handler it adds so later calls can detach
 * them. While the panel is visible, OnFrame raises it when a duel's battlegrounds in-game menu is
 * showing.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Gui1;
using System;
using System.Collections.Generic;
using System.Linq;


namespace BelroTo.Mod {
    public class BattleSchedulerNotificationView : Control {

        private Label                               Title;
        private Button                              JoinButton;
        private Label                               NotificationText;
        /// <summary>
        /// Records the handlers that SetOnJoinButtonClicked attaches to JoinButton.Click so they
        /// can be detached later; handlers added to Click directly are not tracked here.
        /// </summary>
        private List<ControlEventHandler>           JoinButtonEventHandlers = new List<ControlEventHandler>();

        public BattleSchedulerNotificationView() {
            ControlStyle        = Appearances.WindowThinBorderWithBar;
            Size                = new Size(434.85f, 239.589f);
            ContentMargin       = new Padding(0f);
            Anchor              = AnchorStyle.None;

            Title               = new Label {
                Size            = new Size(240f, 23f),
                Position        = new Point(106.675f, 202.089f),
                Anchor          = AnchorStyle.Top,
                Text            = "BATTLE",
                Font            = Appearances.SongStd.Regular(20f),
                BackColor       = new Color(0, 255, 255, 255),
                ForeColor       = new Color(255, 255, 255, 255),
                TextSizing      = TextSizing.Fixed,
                TextAlign       = Alignment.Center
            };                                              Children.Add(Title);

            JoinButton          = new Button(Appearances.HudButtonSmall) {
                Size            = new Size(158f, 54f),
                Position        = new Point(140.675f, 28f),
                Anchor          = AnchorStyle.Bottom,
                Text            = "F6 to join",
                Font            = Appearances.SongStd.Regular(20f),
                ForeColor       = new Color(255, 255, 255, 255),
                TextSizing      = TextSizing.Fixed,
                TextAlign       = Alignment.Right
            };                                              Children.Add(JoinButton);

            // Starts left-aligned, but OnFrame switches it to right alignment on every frame while
            // the panel is visible.
            NotificationText    = new Label {
                Size            = new Size(377.35f, 89f),
                Position        = new Point(35.5f, 81.089f),
                Anchor          = AnchorStyle.Top | AnchorStyle.Left | AnchorStyle.Right,
                Text            = "The battle you signed up for is starting!",
                Font            = Appearances.SongStd.Regular(20f),
                ForeColor       = new Color(255, 255, 255, 255),
                TextSizing      = TextSizing.AutoFit,
                TextAlign       = Alignment.Left
            };                                              Children.Add(NotificationText);

        }


        /// <summary>
        /// By default, detaches every tracked handler before adding the new one, so only one stays
        /// attached. With removeAllExisting false, only an earlier registration of the same handler
        /// is removed, which keeps it from firing twice. A null handler with the default clears all
        /// tracked handlers and adds nothing.
        /// </summary>
        public void SetOnJoinButtonClicked(ControlEventHandler handler, bool removeAllExisting = true) {
            if (removeAllExisting) {
                foreach (var p in JoinButtonEventHandlers) {
                    JoinButton.Click -= p;
                }
                JoinButtonEventHandlers.Clear();
            } else if (JoinButtonEventHandlers.Contains(handler)) {
                JoinButton.Click -= handler;
                JoinButtonEventHandlers.Remove(handler);
            }
            if (handler != null) {
                JoinButton.Click += handler;
                JoinButtonEventHandlers.Add(handler);
            }
        }



        /// <summary>
        /// Base frame logic runs first; the panel is repositioned only while it is Visible.
        /// </summary>
        protected override void OnFrame(float time) {
            base.OnFrame(time);

            if (Visible) {

                // An offset of 0 keeps the bottom edge flush with the UI's; 55.5 lifts the panel.
                float   bgMenuOffset = 0;
                // The offset stays 0 unless the game is a DuelGamemode whose IngameMenu is a
                // BattlegroundsMenu with Visable true; a null menu or a null Visable also leaves
                // it at 0.
                if (BelroTo.Game is DuelGamemode) {
                    if (BelroTo.Duel?.IngameMenu != null) {
                        if (BelroTo.Duel?.IngameMenu is BattlegroundsMenu) {
                            if ((BelroTo.Duel?.IngameMenu as BattlegroundsMenu)?.Visable ?? false) {
                                bgMenuOffset = 55.5f;
                            }
                        }
                    }
                }

                // Right and bottom edges meet the UI's. With a 1920x1080 UI and the menu open: X =
                // 1920 - 434.85 = 1485.15, Y = 55.5, measured up from the bottom edge.
                Position = new Point(UI.Size.X - Size.Width, bgMenuOffset);
                // Replaces the constructor's left alignment each frame, so any alignment set
                // elsewhere does not last while the panel is visible.
                NotificationText.TextAlign = Alignment.Right;
            }
        }

    }
}
