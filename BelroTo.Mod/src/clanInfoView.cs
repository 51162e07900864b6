/*
 * Builds a fixed-size clan details panel and lets callers fill and drive it. The constructor
 * creates every label and both buttons at absolute positions and adds them as children, with the
 * emblem nested inside the colour label. SetDetails then overwrites the placeholder texts and the
 * emblem skin from one DTO. Each button's click handlers are tracked in a list, so later calls to
 * its setter can unsubscribe the earlier ones. The remaining setters toggle the upkeep rows and
 * the buttons' text, visibility and enabled state, and they can be called in any order after
 * construction.
 */
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using System.Collections.Generic;
using System;

namespace BelroTo.Mod
{
    public class ClanInfoView : Control
    {
        /// <summary>
        /// Container for the emblem. It is created with no text, and SetDetails makes its
        /// background transparent so the emblem tint carries the clan colour.
        /// </summary>
        Label BackgroundColour;
        Label Emblem;
        Label ClanName;
        Label ClanTag;
        Label ClanDescription;

        /// <summary>
        /// Each caption label here pairs with a value label declared below. The caption column is
        /// right-aligned and ends at x 246.676 (3.676 + 243), and the value column starts at x
        /// 262.5.
        /// </summary>
        Label MembersLabel;
        Label LeaderLabel;
        Label ServerLabel;
        Label PrivacyLabel;
        Label Members;
        Label Leader;
        Label Server;
        Label Privacy;

        /// <summary>
        /// Shows the localized status message from SetDetails, or any text given to SetStatusText.
        /// It starts empty.
        /// </summary>
        Label Status;

        Button ActionButton2;
        Button ActionButton1;

        public ClanInfoView()
        {
            // The panel is 497.676 by 640 with no content margin, so the child positions below are
            // measured against the full panel area.
            ControlStyle = Appearances.WindowThinBorderWithBar;
            Size = new Size(497.676f, 640);
            ContentMargin = new Sdk.Gui.Padding(0);
            Anchor = AnchorStyle.Bottom | AnchorStyle.Left;

            // Clan Symbol
            BackgroundColour = new Label
            {
                Size = new Size(198, 204),
                Position = new Point(151.088f, 355.5f),
                Anchor = AnchorStyle.Top,
                Text = "",
                Font = Appearances.SongStd.Regular(12),
                ForeColor = new Color(255, 0, 0, 0),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.FitText,
                TextAlign = Alignment.MiddleLeft
            };
            Children.Add(BackgroundColour);
            // The emblem is 198 square and sits at (0, 1) inside the 198 by 204 colour label. Its
            // initial skin is only a placeholder, because SetDetails replaces the whole Style.
            Emblem = new Label
            {
                Size = new Size(198, 198),
                Position = new Point(0, 1),
                Anchor = AnchorStyle.Top,
                ControlStyle = new Style
                {
                    Skin = Skin.CreateSimple("/mod/ui/hud/indicators/modes/bots")
                },

            };
            BackgroundColour.Children.Add(Emblem);

            // ClanName (61.088 + 380 / 2) and ClanTag (151.088 + 200 / 2) share a horizontal
            // centre of 251.088. Keep that centre when resizing either one.
            ClanName = new Label
            {
                Size = new Size(380, 23),
                Position = new Point(61.088f, 602.5f),
                Anchor = AnchorStyle.Top,
                Text = "CLAN NAME",
                Font = Appearances.SongStd.Regular(20),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.FitText,
                TextAlign = Alignment.MiddleCenter
            };
            Children.Add(ClanName);
            ClanTag = new Label
            {
                Size = new Size(200, 23),
                Position = new Point(151.088f, 554.5f),
                Anchor = AnchorStyle.Top,
                Text = "TAG",
                Font = Appearances.SongStd.Regular(20),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.FitText,
                TextAlign = Alignment.MiddleCenter
            };
            Children.Add(ClanTag);
            // Unlike the single-line rows, the description uses TextSizing.FitText2 and top-left
            // alignment, in a 438 by 89 box meant for text that wraps over several lines.
            ClanDescription = new Label
            {
                Size = new Size(438, 89),
                Position = new Point(24.088f, 266.5f),
                Anchor = AnchorStyle.Top,
                Text = "Clan description goes here and will probably overrun into multiple lines",
                Font = Appearances.SongStd.Regular(20),
                ForeColor = new Color(255, 255, 255, 255),
                TextSizing = TextSizing.FitText2,
                TextAlign = Alignment.TopLeft
            };
            Children.Add(ClanDescription);

            // Each caption/value pair shares a y coordinate, and rows step down by 28: 243.5,
            // 215.5, 187.5, 159.5, then the upkeep rows at 131.5 and 103.5. Moving a caption
            // without its value label breaks the pairing.
            MembersLabel = new Label
            {
                Size = new Size(243, 23),
                Position = new Point(3.676f, 243.5f),
                Anchor = AnchorStyle.Top | AnchorStyle.Left,
                Text = "MEMBERS:",
                Font = Appearances.SongStd.Regular(20),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.FitText,
                TextAlign = Alignment.MiddleRight

            };
            Children.Add(MembersLabel);
            LeaderLabel = new Label
            {
                Size = new Size(243, 23),
                Position = new Point(3.676f, 215.5f),
                Anchor = AnchorStyle.Top | AnchorStyle.Left,
                Text = "LEADER:",
                Font = Appearances.SongStd.Regular(20),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.FitText,
                TextAlign = Alignment.MiddleRight

            };
            Children.Add(LeaderLabel);
            ServerLabel = new Label
            {
                Size = new Size(243, 23),
                Position = new Point(3.676f, 187.5f),
                Anchor = AnchorStyle.Top | AnchorStyle.Left,
                Text = "PREFERRED SERVER:",
                Font = Appearances.SongStd.Regular(20),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.FitText,
                TextAlign = Alignment.MiddleRight

            };
            Children.Add(ServerLabel);
            PrivacyLabel = new Label
            {
                Size = new Size(243, 23),
                Position = new Point(3.676f, 159.5f),
                Anchor = AnchorStyle.Top | AnchorStyle.Left,
                Text = "PRIVACY:",
                Font = Appearances.SongStd.Regular(20),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.FitText,
                TextAlign = Alignment.MiddleRight

            };
            Children.Add(PrivacyLabel);
            // Value labels are anchored Top|Right while their captions are anchored Top|Left. The
            // placeholder texts ("0", "LeaderName", "Region", "Open") remain until SetDetails
            // runs.
            Members = new Label
            {
                Size = new Size(200, 23),
                Position = new Point(262.5f, 243.5f),
                Anchor = AnchorStyle.Top | AnchorStyle.Right,
                Text = "0",
                Font = Appearances.SongStd.Regular(20),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.FitText,
                TextAlign = Alignment.MiddleLeft

            };
            Children.Add(Members);
            Leader = new Label
            {
                Size = new Size(200, 23),
                Position = new Point(262.5f, 215.5f),
                Anchor = AnchorStyle.Top | AnchorStyle.Right,
                Text = "LeaderName",
                Font = Appearances.SongStd.Regular(20),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.FitText,
                TextAlign = Alignment.MiddleLeft

            };
            Children.Add(Leader);
            Server = new Label
            {
                Size = new Size(200, 23),
                Position = new Point(262.5f, 187.5f),
                Anchor = AnchorStyle.Top | AnchorStyle.Right,
                Text = "Region",
                Font = Appearances.SongStd.Regular(20),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.FitText,
                TextAlign = Alignment.MiddleLeft

            };
            Children.Add(Server);
            Privacy = new Label
            {
                Size = new Size(200, 23),
                Position = new Point(262.5f, 159.5f),
                Anchor = AnchorStyle.Top | AnchorStyle.Right,
                Text = "Open",
                Font = Appearances.SongStd.Regular(20),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.FitText,
                TextAlign = Alignment.MiddleLeft

            };
            Children.Add(Privacy);

            Status = new Label
            {
                Size = new Size(474, 23),
                Position = new Point(14.088f, 58.5f),
                Anchor = AnchorStyle.Top,
                Text = "",
                Font = Appearances.SongStd.Regular(20),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.FitText,
                TextAlign = Alignment.MiddleCenter
            };
            Children.Add(Status);

            // ActionButton2 is anchored to the bottom, left and right, while ActionButton1 below
            // is anchored only to the bottom. The two buttons stack vertically at y 59 and y 10.
            ActionButton2 = new Button(Appearances.HudButtonSmall)
            {
                Size = new Size(293.176f, 44),
                Position = new Point(104.5f, 59),
                Anchor = AnchorStyle.Bottom | AnchorStyle.Left | AnchorStyle.Right,
                Text = "ACTION2",
                Font = Appearances.SongStd.Regular(20),
                ForeColor = new Color(255, 255, 255, 255),
                TextSizing = TextSizing.FitText,
                TextAlign = Alignment.BottomCenter
            };
            Children.Add(ActionButton2);

            // ActionButton1 is centred at 104.088 + 294 / 2 = 251.088, the same centre as the name
            // and tag labels.
            ActionButton1 = new Button(Appearances.HudButtonSmall)
            {
                Size = new Size(294, 44),
                Position = new Point(104.088f, 10),
                Anchor = AnchorStyle.Bottom,
                Text = "ACTION1",
                Font = Appearances.SongStd.Regular(20),
                ForeColor = new Color(255, 255, 255, 255),
                TextSizing = TextSizing.FitText,
                TextAlign = Alignment.BottomCenter
            };
            Children.Add(ActionButton1);





            // The upkeep and treasury rows are created after the buttons, but their positions
            // continue the 28-unit row spacing. They use fields declared further down, which C#
            // allows anywhere in the class.
            WeeklyUpkeepLabel = new Label
            {
                Size = new Size(243, 23),
                Position = new Point(3.676f, 131.5f),
                Anchor = AnchorStyle.Top | AnchorStyle.Left,
                Text = "WEEKLY UPKEEP:",
                Font = Appearances.SongStd.Regular(20),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.FitText,
                TextAlign = Alignment.MiddleRight
            };
            Children.Add(WeeklyUpkeepLabel);

            WeeklyUpkeep = new Label
            {
                Size = new Size(200, 23),
                Position = new Point(262.5f, 131.5f),
                Anchor = AnchorStyle.Top | AnchorStyle.Right,
                Text = "25c",
                Font = Appearances.SongStd.Regular(20),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.FitText,
                TextAlign = Alignment.MiddleLeft
            };
            Children.Add(WeeklyUpkeep);

            ChestLabel = new Label
            {
                Size = new Size(243, 23),
                Position = new Point(3.676f, 103.5f),
                Anchor = AnchorStyle.Top | AnchorStyle.Left,
                Text = "TREASURY TOTAL:",
                Font = Appearances.SongStd.Regular(20),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.FitText,
                TextAlign = Alignment.MiddleRight
            };
            Children.Add(ChestLabel);

            Chest = new Label
            {
                Size = new Size(200, 23),
                Position = new Point(262.5f, 103.5f),
                Anchor = AnchorStyle.Top | AnchorStyle.Right,
                Text = "25c",
                Font = Appearances.SongStd.Regular(20),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.FitText,
                TextAlign = Alignment.MiddleLeft
            };
            Children.Add(Chest);
        }

        /// <summary>
        /// Holds exactly the handlers this class has attached to ActionButton2.Click, so they can
        /// be detached later. The setter below keeps each handler in the list at most once.
        /// </summary>
        List<ControlEventHandler> ActionButton2EventHandlers = new List<ControlEventHandler>();
        /// <summary>
        /// With removeAllExisting true (the default), every tracked handler is detached and the
        /// list is emptied before the new one is attached. Passing null therefore clears all of
        /// them. With false, a handler that is already tracked is detached and then re-attached, so
        /// it still fires only once per click, and other tracked handlers stay attached. A null
        /// handler with false changes nothing, because null is never added to the list.
        /// </summary>
        public void SetOnActionButton2Clicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (ControlEventHandler existingHandler in ActionButton2EventHandlers)
                {
                    ActionButton2.Click -= existingHandler;
                }
                ActionButton2EventHandlers.Clear();
            }
            else if (ActionButton2EventHandlers.Contains(handler))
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


        /// <summary>
        /// Same bookkeeping as for ActionButton2, but for ActionButton1.Click.
        /// </summary>
        List<ControlEventHandler> ActionButton1EventHandlers = new List<ControlEventHandler>();
        /// <summary>
        /// Follows the same rules as SetOnActionButton2Clicked. The default call replaces all
        /// handlers, and passing false adds a handler without duplicating it.
        /// </summary>
        public void SetOnActionButton1Clicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (ControlEventHandler existingHandler in ActionButton1EventHandlers)
                {
                    ActionButton1.Click -= existingHandler;
                }
                ActionButton1EventHandlers.Clear();
            }
            else if (ActionButton1EventHandlers.Contains(handler))
            {
                ActionButton1.Click -= handler;
                ActionButton1EventHandlers.Remove(handler);
            }

            if (handler != null)
            {
                ActionButton1.Click += handler;
                ActionButton1EventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Copies every displayed field from the DTO, so details must not be null. It also
        /// overwrites any status text set earlier through SetStatusText. The upkeep and treasury
        /// labels are filled even while SetUpkeepVisible has hidden them.
        /// </summary>
        public void SetDetails(ClanDetailsWithStatusMessageDto details)
        {
            ClanName.Text = details.Name;
            ClanTag.Text = details.Tag;
            // An integer member count such as 12 becomes the text "12".
            Members.Text = details.MemberCount.ToString();
            Leader.Text = details.Leader;
            // The server row shows the display string obtained for the preferred data centre, not
            // the raw data centre value.
            Server.Text = My.MasterServer.GetRegionNameForDisplay(details.PreferredDataCenter);
            // Only RequiresInvite gets a custom wording, "Invite Only". Every other privacy value
            // shows its enum name through ToString.
            Privacy.Text = details.Privacy == global::BelroTo.Common.Battlegrounds.ClanPrivacy.RequiresInvite ? "Invite Only" : details.Privacy.ToString();
            // The clan colour is applied as the emblem's tint below, so the container background
            // is cleared to transparent.
            BackgroundColour.BackColor = Color.Transparent;
            // A fresh Style replaces the placeholder skin. For example, an Emblem value of "lion"
            // loads "/mod/ui/heraldry/lion".
            Emblem.ControlStyle = new Style
            {
                Skin = Skin.CreateSimple("/mod/ui/heraldry/" + details.Emblem)
            };
            // This line must run after the Style assignment above, because it tints the new skin's
            // inner layer. Alpha(1.0f) sets the tint to full opacity whatever alpha the clan
            // colour carries.
            Emblem.ControlStyle.Skin.Inner.Tint = new Color(details.BackgroundColour).Alpha(1.0f);
            ClanDescription.Text = details.Description;
            // The DTO carries a lookup key, which StringLookup turns into the text that is shown.
            SetStatusText(StringLookup.GetString(details.StatusMessage));
            // Currency values get a "c" suffix, so an upkeep of 40 shows as "40c". The treasury
            // line below is formatted the same way.
            WeeklyUpkeep.Text = details.OurClanWeeklyUpkeep.ToString() + "c";
            Chest.Text = details.OurClanChestCurrency.ToString() + "c";
        }
        Label WeeklyUpkeepLabel;
        Label WeeklyUpkeep;
        Label ChestLabel;
        Label Chest;
        /// <summary>
        /// Shows or hides both upkeep rows, caption and value together, so a caption never appears
        /// without its value.
        /// </summary>
        public void SetUpkeepVisible(bool visible)
        {
            WeeklyUpkeep.Visible = visible;
            WeeklyUpkeepLabel.Visible = visible;
            Chest.Visible = visible;
            ChestLabel.Visible = visible;
        }

        /// <summary>
        /// Null or empty text hides the button, and any other text shows it. For example, "" hides
        /// it and "JOIN" shows it labelled JOIN.
        /// </summary>
        public void SetAction1Text(string text)
        {
            ActionButton1.Text = text;
            ActionButton1.Visible = !string.IsNullOrEmpty(text);
        }
        /// <summary>
        /// Saves the size before changing Enabled and restores it afterwards, so toggling the
        /// enabled state leaves the button's size unchanged.
        /// </summary>
        public void SetAction1Enabled(bool enabled)
        {
            Size size = ActionButton1.Size;
            ActionButton1.Enabled = enabled;
            ActionButton1.Size = size;
        }

        /// <summary>
        /// Same rule as SetAction1Text: null or empty text hides ActionButton2.
        /// </summary>
        public void SetAction2Text(string text)
        {
            ActionButton2.Text = text;
            ActionButton2.Visible = !string.IsNullOrEmpty(text);
        }

        /// <summary>
        /// SetDetails also calls this, so whichever call runs last decides what the status line
        /// shows.
        /// </summary>
        public void SetStatusText(string text)
        {
            Status.Text = text;
        }
    }
}
