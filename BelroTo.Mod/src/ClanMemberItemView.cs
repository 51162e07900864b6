/*
 * One row of a clan member list. The constructor places fixed-position labels and two
 * right-anchored buttons with placeholder text. Setup fills the labels from a ClanMemberDto and
 * decides which buttons show, and with what captions, from the local player's rank and the
 * member's join state. The two SetOn…Clicked methods attach click behavior separately and record
 * each handler so it can be detached later. Setup only changes captions, so callers must attach
 * handlers that match the captions Setup chose.
 */
using BelroTo.Common.Battlegrounds;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;

namespace BelroTo.Mod
{
    public class ClanMemberItemView : Control
    {
        private Label MemberName;
        private Label HighestTitle;
        private Label Level;
        private Label Troops;
        private Button ActionButton;
        private Button ActionButton2;
        private Label UpkeepAmountPaid;

        /// <summary>
        /// A handler can be removed from an event only by passing the same delegate, so these lists
        /// keep every handler added through the SetOn methods for later removal.
        /// </summary>
        private List<ControlEventHandler> ActionButtonEventHandlers = new List<ControlEventHandler>();
        private List<ControlEventHandler> ActionButton2EventHandlers = new List<ControlEventHandler>();

        public ClanMemberItemView()
        {

            ControlStyle = null;
            // The width ends exactly at ActionButton's right edge: 876 + 128 = 1004.
            Size = new Size(1004.421f, 25);
            ContentMargin = new Padding(0);

            Anchor = AnchorStyle.Left | AnchorStyle.Bottom | AnchorStyle.Right;
            
            // Columns run left to right: name 10–294, title 294–431, level 433–497, troops
            // 497–557, upkeep 577–664, then ActionButton2 757–876 and ActionButton 876–1004.
            MemberName = new Label
            {
                Size = new Size(284, 23),
                Position = new Point(10, 2),
                Anchor = AnchorStyle.Left | AnchorStyle.Top,
                Text = "Member Name Goes Here",
                Font = Appearances.SongStd.Regular(20), ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
            };

            MemberName.TextSizing = TextSizing.FitHorizontal;
            MemberName.TextAlign = Alignment.MiddleLeft;

            this.Children.Add(MemberName);

            HighestTitle = new Label
            {
                Size = new Size(137, 23),
                Position = new Point(294, 2),
                Anchor = AnchorStyle.Left | AnchorStyle.Top,
                Text = "Title",
                Font = Appearances.SongStd.Regular(20), ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
            };

            HighestTitle.TextSizing = TextSizing.FitHorizontal;
            HighestTitle.TextAlign = Alignment.MiddleLeft;

            this.Children.Add(HighestTitle);

            Level = new Label
            {
                Size = new Size(64, 23),
                Position = new Point(433, 2),
                Anchor = AnchorStyle.Left | AnchorStyle.Top,
                Text = "0",
                Font = Appearances.SongStd.Regular(20), ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
            };

            Level.TextSizing = TextSizing.FitHorizontal;
            Level.TextAlign = Alignment.MiddleLeft;

            this.Children.Add(Level);

            Troops = new Label
            {
                Size = new Size(60, 23),
                Position = new Point(497, 2),
                Anchor = AnchorStyle.Left | AnchorStyle.Top,
                Text = "1000",
                Font = Appearances.SongStd.Regular(20), ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
            };

            Troops.TextSizing = TextSizing.FitHorizontal;
            Troops.TextAlign = Alignment.MiddleLeft;

            this.Children.Add(Troops);

            // The text set here is only a default; Setup overwrites it or hides the button.
            ActionButton = new Button(Appearances.HudButtonSmallNoContentMargin)
            {
                Size = new Size(128, 23),
                Position = new Point(876, 2),
                Anchor = AnchorStyle.Right | AnchorStyle.Top,
                Text = "CANCEL INVITE",
                Font = Appearances.SongStd.Regular(16),
                ForeColor = new Color(255, 255, 255, 255),
            };

            ActionButton.TextSizing = TextSizing.FitHorizontal;
            ActionButton.TextAlign = Alignment.Center;
            
            this.Children.Add(ActionButton);

            // Placed directly left of ActionButton, since 757 + 119 = 876.
            ActionButton2 = new Button(Appearances.HudButtonSmallNoContentMargin)
            {
                Size = new Size(119, 23),
                Position = new Point(757, 2),
                Anchor = AnchorStyle.Right | AnchorStyle.Top,
                Text = "REJECT",
                Font = Appearances.SongStd.Regular(16),
                ForeColor = new Color(255, 255, 255, 255),
            };

            ActionButton2.TextSizing = TextSizing.FitHorizontal;
            ActionButton2.TextAlign = Alignment.Center;

            this.Children.Add(ActionButton2);

            UpkeepAmountPaid = new Label
            {
                Size = new Size(87, 23),
                Position = new Point(577, 2),
                Anchor = AnchorStyle.Left | AnchorStyle.Top,
                Text = "10c",
                Font = Appearances.SongStd.Regular(20), ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
            };

            UpkeepAmountPaid.TextSizing = TextSizing.FitHorizontal;
            UpkeepAmountPaid.TextAlign = Alignment.MiddleLeft;

            this.Children.Add(UpkeepAmountPaid);
        }

        /// <summary>
        /// With removeAllExisting (the default), every tracked handler is detached first, so the
        /// button ends up with only the new one. Otherwise only an earlier copy of the same handler
        /// is removed before re-adding, so it never fires twice. Passing null with the default
        /// clears the button entirely.
        /// </summary>
        public void SetOnActionButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach(var h in this.ActionButtonEventHandlers)
                    ActionButton.Click -= h;

                ActionButtonEventHandlers.Clear();
            }
            else if (this.ActionButtonEventHandlers.Contains(handler))
            {
                ActionButton.Click -= handler;
                ActionButtonEventHandlers.Remove(handler);
            }

            if (handler != null)
            {
                ActionButton.Click += handler;
                ActionButtonEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Behaves the same as SetOnActionButtonClicked, but for ActionButton2 and its own handler
        /// list.
        /// </summary>
        public void SetOnActionButton2Clicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var h in this.ActionButton2EventHandlers)
                    ActionButton2.Click -= h;

                ActionButton2EventHandlers.Clear();
            }
            else if (this.ActionButton2EventHandlers.Contains(handler))
            {
                ActionButton2.Click -= handler;
                ActionButton2EventHandlers.Remove(handler);
            }

            if (handler != null)
            {
                ActionButton2.Click += handler;
                ActionButton2EventHandlers.Add(handler);
            }
        }

        public void Setup(ClanMemberDto data, ClanRank localPlayerRank)
        {
            var styles = new StyleCollection
            {
                [StyleState.Normal] = new Style { BackColor = Color.Transparent },
                [StyleState.Highlighted] = new Style { BackColor = Color.Gray.Alpha(0.5f) },
            };

            this.Appearance = new Appearance
            {
                Control = styles,

                Container = styles
            };

            // This selection handler is not recorded in either list, so the SetOn methods never
            // remove it.
            Click += (sender) =>
            {
                sender.Selected = true;
            };

            this.MemberName.SuppressedInput = true;
            this.HighestTitle.SuppressedInput = true;
            this.Level.SuppressedInput = true;

            this.MemberName.Text = data.PlayerName;
            this.HighestTitle.Text = data.HighestTitle;
            this.Level.Text = data.Level.ToString();
            // Zero or negative upkeep shows blank; 25 shows "25c".
            if (data.UpkeepPaidAmount <= 0)
                this.UpkeepAmountPaid.Text = "";
            else
                this.UpkeepAmountPaid.Text = data.UpkeepPaidAmount + "c";
            this.Troops.Text = data.Troops.ToString();

            // Branch order matters. An officer viewing a sent invite fails this test and the
            // captain-only third test, so both buttons are hidden for them.
            if (localPlayerRank == ClanRank.Captain && data.JoinMessage == ClanMessageType.InviteSent)
            {
                this.ActionButton.Text = "CANCEL INVITE";
                this.ActionButton.Visible = true;
                this.ActionButton2.Visible = false;   
            }
            else if ((localPlayerRank == ClanRank.Captain || localPlayerRank == ClanRank.Officer) && data.JoinMessage == ClanMessageType.RequestSent)
            {
                this.ActionButton2.Text = "ACCEPT";
                this.ActionButton2.Visible = true;

                this.ActionButton.Text = "REJECT";
                this.ActionButton.Visible = true;
            }
            else if (localPlayerRank == ClanRank.Captain && (data.Rank == ClanRank.Officer || data.Rank == ClanRank.Grunt))
            {
                this.ActionButton.Text = "REMOVE";
                this.ActionButton.Visible = true;
                this.ActionButton2.Visible = false;
            }
            else
            {
                // Hiding both buttons covers every viewer and member combination not matched
                // above.
                this.ActionButton.Visible = false;
                this.ActionButton2.Visible = false;
            }
        }
    }
}
