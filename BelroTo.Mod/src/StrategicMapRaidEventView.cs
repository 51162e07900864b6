/*
 * Builds a fixed-layout panel that shows one scheduled battle: who attacks, the player and troop
 * counts on each side, when it starts in local time, how long it may last and where the viewing
 * player stands. The constructor creates every caption and value control at absolute coordinates
 * and adds each to Children. SetDetails then overwrites the value controls and the status line
 * from a BattleSchedulerEventDto, and it can be called again to refresh them. The two
 * SetOn…Clicked methods attach click handlers to the player-count buttons, recording each one in a
 * list so a later call can detach it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.Gui1;
using BelroTo.Common;

namespace BelroTo.Mod
{
    public class StrategicMapRaidEventView : Control
    {
        /// <summary>
        /// Fields ending in Label hold fixed captions; their partners without the suffix hold
        /// values that SetDetails rewrites. TimeZoneLabel and StatusMessage are the exceptions:
        /// SetDetails rewrites both of them.
        /// </summary>
        private Label Title;
        private Label AttackingPlayerLabel;
        private Label AttackingPlayer;
        private Label AttackingClanLabel;
        private Label AttackingClan;
        private Label AttackerPlayersLabel;
        /// <summary>
        /// The two player counts are Buttons rather than Labels so that click handlers can be
        /// hooked to them through SetOnAttackerPlayersClicked and SetOnDefenderPlayersClicked.
        /// </summary>
        private Button AttackerPlayers;
        private Label DefenderPlayersLabel;
        private Button DefenderPlayers;
        private Label AttackerTroopsLabel;
        private Label AttackerTroops;
        private Label DefenderTroopsLabel;
        private Label DefenderTroops;
        private Label WhenLabel;
        private Label When;
        private Label TimeZoneLabel;
        /// <summary>
        /// Text and colour are both chosen in SetDetails from the querying player's status, so this
        /// line changes with the viewer and not only with the event.
        /// </summary>
        private Label StatusMessage;
        private Label LengthLabel;
        private Label Length;

        /// <summary>
        /// Every child is placed by absolute Position inside a 383.965 by 485.271 panel with zero
        /// content margin. Rows are told apart only by y: the title has the largest y (447.771) and
        /// the status line the smallest (15.771). Captions sit at x around 35.5 and values at x
        /// around 184.5 on the same y.
        /// </summary>
        public StrategicMapRaidEventView()
        {
            ControlStyle = Appearances.WindowThinBorderWithBar;
            Size = new Size(383.965f, 485.271f);
            ContentMargin = new Padding(0);
            Anchor = AnchorStyle.Center;

            Title = new Label();
            Title.Size = new Size(320, 23);
            // The +6 is added on top of the base row coordinate. The attacker row (+8) and the
            // defender-players row (+2) are adjusted the same way, so moving a row means editing
            // both its base value and its offset.
            Title.Position = new Point(35.2325f, 441.771f + 6.0f);
            Title.Anchor = AnchorStyle.TopCenter;
            Title.Text = "BATTLE";
            Title.Font = Appearances.SongStd.Regular(20F);
            Title.ForeColor = new Color(255, 255, 255, 255);
            Title.BackColor = new Color(0, 255, 255, 255);
            Title.TextSizing = TextSizing.NoWrap;
            Title.TextAlign = Alignment.Center;
            Children.Add(Title);

            AttackingPlayerLabel = new Label();
            AttackingPlayerLabel.Size = new Size(159, 27);
            AttackingPlayerLabel.Position = new Point(35.5f, 369.771f + 8.0f);
            AttackingPlayerLabel.Anchor = AnchorStyle.MiddleLeft;
            AttackingPlayerLabel.Text = "ATTACKER";
            AttackingPlayerLabel.Font = Appearances.SongStd.Regular(20F);
            AttackingPlayerLabel.ForeColor = new Color(255, 255, 255, 255);
            AttackingPlayerLabel.BackColor = new Color(0, 255, 255, 255);
            AttackingPlayerLabel.TextSizing = TextSizing.NoWrap;
            AttackingPlayerLabel.TextAlign = Alignment.BottomLeft;
            Children.Add(AttackingPlayerLabel);

            AttackingPlayer = new Label();
            AttackingPlayer.Size = new Size(185.465f, 27);
            // Shares the caption's y (377.771) so the name lines up beside "ATTACKER". Its zero
            // BackColor differs from the captions' BackColor.
            AttackingPlayer.Position = new Point(184.5f, 369.771f + 8.0f);
            AttackingPlayer.Anchor = AnchorStyle.MiddleRight;
            AttackingPlayer.Text = "PlayerName";
            AttackingPlayer.Font = Appearances.SongStd.Regular(20F);
            AttackingPlayer.ForeColor = new Color(255, 255, 255, 255);
            AttackingPlayer.BackColor = new Color(0, 0, 0, 0);
            AttackingPlayer.TextSizing = TextSizing.NoWrap;
            AttackingPlayer.TextAlign = Alignment.BottomLeft;
            Children.Add(AttackingPlayer);

            AttackingClanLabel = new Label();
            AttackingClanLabel.Size = new Size(134, 27);
            AttackingClanLabel.Position = new Point(35.5f, 335.771f);
            AttackingClanLabel.Anchor = AnchorStyle.MiddleLeft;
            AttackingClanLabel.Text = "CLAN";
            AttackingClanLabel.Font = Appearances.SongStd.Regular(20F);
            AttackingClanLabel.ForeColor = new Color(255, 255, 255, 255);
            AttackingClanLabel.BackColor = new Color(0, 255, 255, 255);
            AttackingClanLabel.TextSizing = TextSizing.NoWrap;
            AttackingClanLabel.TextAlign = Alignment.BottomLeft;
            Children.Add(AttackingClanLabel);

            AttackingClan = new Label();
            AttackingClan.Size = new Size(185.465f, 27);
            AttackingClan.Position = new Point(184.5f, 335.771f);
            AttackingClan.Anchor = AnchorStyle.MiddleRight;
            AttackingClan.Text = "Clan Name";
            AttackingClan.Font = Appearances.SongStd.Regular(20F);
            AttackingClan.ForeColor = new Color(255, 255, 255, 255);
            AttackingClan.BackColor = new Color(0, 0, 0, 0);
            AttackingClan.TextSizing = TextSizing.NoWrap;
            AttackingClan.TextAlign = Alignment.BottomLeft;
            Children.Add(AttackingClan);

            AttackerPlayersLabel = new Label();
            AttackerPlayersLabel.Size = new Size(159, 27);
            AttackerPlayersLabel.Position = new Point(35.5f, 292.771f);
            AttackerPlayersLabel.Anchor = AnchorStyle.MiddleLeft;
            AttackerPlayersLabel.Text = "ATK PLAYERS";
            AttackerPlayersLabel.Font = Appearances.SongStd.Regular(20F);
            AttackerPlayersLabel.ForeColor = new Color(255, 255, 255, 255);
            AttackerPlayersLabel.BackColor = new Color(0, 255, 255, 255);
            AttackerPlayersLabel.TextSizing = TextSizing.NoWrap;
            AttackerPlayersLabel.TextAlign = Alignment.BottomLeft;
            Children.Add(AttackerPlayersLabel);

            // Both count buttons use the margin-free small HUD style and an 18pt font, 2pt smaller
            // than the labels, so the count fits the 27-pixel height. They show "0" until
            // SetDetails writes the counts.
            AttackerPlayers = new Button(Appearances.HudButtonSmallNoContentMargin);
            AttackerPlayers.Size = new Size(93, 27);
            AttackerPlayers.Position = new Point(183.5f, 292.771f);
            AttackerPlayers.Anchor = AnchorStyle.MiddleLeft;
            AttackerPlayers.Text = "0";
            AttackerPlayers.Font = Appearances.SongStd.Regular(18F);
            AttackerPlayers.ForeColor = new Color(255, 255, 255, 255);
            AttackerPlayers.TextSizing = TextSizing.NoWrap;
            AttackerPlayers.TextAlign = Alignment.Center;
            Children.Add(AttackerPlayers);

            DefenderPlayersLabel = new Label();
            DefenderPlayersLabel.Size = new Size(134, 27);
            DefenderPlayersLabel.Position = new Point(35.5f, 243.771f + 2.0f);
            DefenderPlayersLabel.Anchor = AnchorStyle.MiddleLeft;
            DefenderPlayersLabel.Text = "DEF PLAYERS";
            DefenderPlayersLabel.Font = Appearances.SongStd.Regular(20F);
            DefenderPlayersLabel.ForeColor = new Color(255, 255, 255, 255);
            DefenderPlayersLabel.BackColor = new Color(0, 255, 255, 255);
            DefenderPlayersLabel.TextSizing = TextSizing.NoWrap;
            DefenderPlayersLabel.TextAlign = Alignment.BottomLeft;
            Children.Add(DefenderPlayersLabel);

            DefenderPlayers = new Button(Appearances.HudButtonSmallNoContentMargin);
            DefenderPlayers.Size = new Size(93, 27);
            DefenderPlayers.Position = new Point(183.5f, 243.771f + 2.0f);
            DefenderPlayers.Anchor = AnchorStyle.MiddleLeft;
            DefenderPlayers.Text = "0";
            DefenderPlayers.Font = Appearances.SongStd.Regular(18F);
            DefenderPlayers.ForeColor = new Color(255, 255, 255, 255);
            DefenderPlayers.TextSizing = TextSizing.NoWrap;
            DefenderPlayers.TextAlign = Alignment.Center;
            Children.Add(DefenderPlayers);

            AttackerTroopsLabel = new Label();
            AttackerTroopsLabel.Size = new Size(159, 27);
            AttackerTroopsLabel.Position = new Point(35.5f, 198.771f);
            AttackerTroopsLabel.Anchor = AnchorStyle.MiddleLeft;
            AttackerTroopsLabel.Text = "ATK TROOPS";
            AttackerTroopsLabel.Font = Appearances.SongStd.Regular(20F);
            AttackerTroopsLabel.ForeColor = new Color(255, 255, 255, 255);
            AttackerTroopsLabel.BackColor = new Color(0, 255, 255, 255);
            AttackerTroopsLabel.TextSizing = TextSizing.NoWrap;
            AttackerTroopsLabel.TextAlign = Alignment.BottomLeft;
            Children.Add(AttackerTroopsLabel);

            AttackerTroops = new Label();
            AttackerTroops.Size = new Size(62, 27);
            AttackerTroops.Position = new Point(184.5f, 198.771f);
            AttackerTroops.Anchor = AnchorStyle.MiddleLeft;
            AttackerTroops.Text = "500";
            AttackerTroops.Font = Appearances.SongStd.Regular(20F);
            AttackerTroops.ForeColor = new Color(255, 255, 255, 255);
            AttackerTroops.BackColor = new Color(0, 0, 0, 0);
            AttackerTroops.TextSizing = TextSizing.NoWrap;
            AttackerTroops.TextAlign = Alignment.BottomLeft;
            Children.Add(AttackerTroops);

            DefenderTroopsLabel = new Label();
            DefenderTroopsLabel.Size = new Size(134, 27);
            DefenderTroopsLabel.Position = new Point(35.5f, 151.771f);
            DefenderTroopsLabel.Anchor = AnchorStyle.MiddleLeft;
            DefenderTroopsLabel.Text = "DEF TROOPS";
            DefenderTroopsLabel.Font = Appearances.SongStd.Regular(20F);
            DefenderTroopsLabel.ForeColor = new Color(255, 255, 255, 255);
            DefenderTroopsLabel.BackColor = new Color(0, 255, 255, 255);
            DefenderTroopsLabel.TextSizing = TextSizing.NoWrap;
            DefenderTroopsLabel.TextAlign = Alignment.BottomLeft;
            Children.Add(DefenderTroopsLabel);

            DefenderTroops = new Label();
            DefenderTroops.Size = new Size(93, 27);
            DefenderTroops.Position = new Point(184.5f, 151.771f);
            DefenderTroops.Anchor = AnchorStyle.MiddleLeft;
            DefenderTroops.Text = "500";
            DefenderTroops.Font = Appearances.SongStd.Regular(20F);
            DefenderTroops.ForeColor = new Color(255, 255, 255, 255);
            DefenderTroops.BackColor = new Color(0, 0, 0, 0);
            DefenderTroops.TextSizing = TextSizing.NoWrap;
            DefenderTroops.TextAlign = Alignment.BottomLeft;
            Children.Add(DefenderTroops);

            WhenLabel = new Label();
            WhenLabel.Size = new Size(134, 27);
            WhenLabel.Position = new Point(36.5f, 106.771f);
            WhenLabel.Anchor = AnchorStyle.MiddleLeft;
            WhenLabel.Text = "LOCAL TIME";
            WhenLabel.Font = Appearances.SongStd.Regular(20F);
            WhenLabel.ForeColor = new Color(255, 255, 255, 255);
            WhenLabel.BackColor = new Color(0, 255, 255, 255);
            WhenLabel.TextSizing = TextSizing.NoWrap;
            WhenLabel.TextAlign = Alignment.BottomLeft;
            Children.Add(WhenLabel);

            When = new Label();
            When.Size = new Size(183, 27);
            When.Position = new Point(184.5f, 106.771f);
            When.Anchor = AnchorStyle.MiddleLeft;
            When.Text = "27 May 08:00";
            When.Font = Appearances.SongStd.Regular(20F);
            When.ForeColor = new Color(255, 255, 255, 255);
            When.BackColor = new Color(0, 0, 0, 0);
            When.TextSizing = TextSizing.NoWrap;
            When.TextAlign = Alignment.BottomLeft;
            Children.Add(When);

            // Has no caption of its own. It sits in the value column under When, and SetDetails
            // fills it with the zone name or clears it.
            TimeZoneLabel = new Label();
            TimeZoneLabel.Size = new Size(187, 27);
            TimeZoneLabel.Position = new Point(184.5f, 74.771f);
            TimeZoneLabel.Anchor = AnchorStyle.MiddleLeft;
            TimeZoneLabel.Text = "Timezone";
            TimeZoneLabel.Font = Appearances.SongStd.Regular(20F);
            TimeZoneLabel.ForeColor = new Color(255, 255, 255, 255);
            TimeZoneLabel.BackColor = new Color(0, 255, 255, 255);
            TimeZoneLabel.TextSizing = TextSizing.NoWrap;
            TimeZoneLabel.TextAlign = Alignment.BottomLeft;
            Children.Add(TimeZoneLabel);

            // Spans both columns (319 wide) because it carries a whole sentence rather than a
            // caption–value pair.
            StatusMessage = new Label();
            StatusMessage.Size = new Size(319, 27);
            StatusMessage.Position = new Point(36.5f, 15.771f);
            StatusMessage.Anchor = AnchorStyle.MiddleLeft;
            StatusMessage.Text = "Status";
            StatusMessage.Font = Appearances.SongStd.Regular(20F);
            StatusMessage.ForeColor = new Color(255, 255, 255, 255);
            StatusMessage.BackColor = new Color(0, 255, 255, 255);
            StatusMessage.TextSizing = TextSizing.NoWrap;
            StatusMessage.TextAlign = Alignment.BottomLeft;
            Children.Add(StatusMessage);

            LengthLabel = new Label();
            LengthLabel.Size = new Size(134, 27);
            LengthLabel.Position = new Point(35.5f, 42.771f);
            LengthLabel.Anchor = AnchorStyle.MiddleLeft;
            LengthLabel.Text = "MAX DURATION";
            LengthLabel.Font = Appearances.SongStd.Regular(20F);
            LengthLabel.ForeColor = new Color(255, 255, 255, 255);
            LengthLabel.BackColor = new Color(0, 255, 255, 255);
            LengthLabel.TextSizing = TextSizing.NoWrap;
            LengthLabel.TextAlign = Alignment.BottomLeft;
            Children.Add(LengthLabel);

            Length = new Label();
            Length.Size = new Size(187, 27);
            Length.Position = new Point(183.5f, 42.771f);
            Length.Anchor = AnchorStyle.MiddleLeft;
            Length.Text = "30 minutes";
            Length.Font = Appearances.SongStd.Regular(20F);
            Length.ForeColor = new Color(255, 255, 255, 255);
            Length.BackColor = new Color(0, 255, 255, 255);
            Length.TextSizing = TextSizing.NoWrap;
            Length.TextAlign = Alignment.BottomLeft;
            Children.Add(Length);
        }

        /// <summary>
        /// Tracks only the handlers added through the method below, so it can detach exactly those.
        /// Handlers attached to AttackerPlayers.Click in any other way are never removed here.
        /// </summary>
        List<ControlEventHandler> AttackerPlayersEventHandlers = new List<ControlEventHandler>();
        /// <summary>
        /// With the default removeAllExisting, every tracked handler is unsubscribed first, so the
        /// new one becomes the only tracked handler. Passing null then just clears them all. With
        /// false, the given handler is removed once if it is already tracked and then re-added, so
        /// it never ends up subscribed twice through this method.
        /// </summary>
        public void SetOnAttackerPlayersClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var x in AttackerPlayersEventHandlers) AttackerPlayers.Click -= x;
                AttackerPlayersEventHandlers.Clear();
            }
            else if (AttackerPlayersEventHandlers.Contains(handler))
            {
                // Contains and Remove use delegate equality, so a new delegate for the same method
                // on the same target counts as the same handler.
                AttackerPlayers.Click -= handler;
                AttackerPlayersEventHandlers.Remove(handler);
            }

            // A null handler is never subscribed or stored, so the list holds only real delegates.
            if (handler != null)
            {
                AttackerPlayers.Click += handler;
                AttackerPlayersEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Same bookkeeping as the attacker pair, applied to the DefenderPlayers button. A change
        /// to one method's rules should be mirrored in the other.
        /// </summary>
        List<ControlEventHandler> DefenderPlayersEventHandlers = new List<ControlEventHandler>();
        public void SetOnDefenderPlayersClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var x in DefenderPlayersEventHandlers) DefenderPlayers.Click -= x;
                DefenderPlayersEventHandlers.Clear();
            }
            else if (DefenderPlayersEventHandlers.Contains(handler))
            {
                DefenderPlayers.Click -= handler;
                DefenderPlayersEventHandlers.Remove(handler);
            }

            if (handler != null)
            {
                DefenderPlayers.Click += handler;
                DefenderPlayersEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// eventDetails must not be null, since its members are read at once. Each call rewrites
        /// every value control, the status text and When's sizing, so repeated calls leave no stale
        /// values from an earlier event.
        /// </summary>
        public void SetDetails(BattleSchedulerEventDto eventDetails)
        {
            AttackingPlayer.Text = eventDetails.InitiatingPlayerName;
            AttackingClan.Text = eventDetails.InitiatingClanName;
            string gold = "0xFFB08888";
            string white = "0xFFFFFFFF";
            // The plain count is the approved players only, preceded by the white sequence.
            string attackTotal = "\uE000" + white +"\uE000" + eventDetails.AttackPlayerCountApprovedOnly.ToString();
            // A pending suffix is added only when approval is required and more players have
            // joined than were approved. Example: 7 joined, 5 approved, approval required: the
            // text gets "(+2)" inside the gold sequence, followed by the white sequence again.
            // Without required approval, no suffix appears even if the counts differ.
            if (eventDetails.AttackPlayerCount > eventDetails.AttackPlayerCountApprovedOnly && eventDetails.AttackRequiresApproval) attackTotal += "\uE000" + gold + "\uE000(+" + (eventDetails.AttackPlayerCount - eventDetails.AttackPlayerCountApprovedOnly) + ")\uE000" + white + "\uE000";
            string defendTotal = "\uE000"+white+"\uE000" + eventDetails.DefendPlayerCountApprovedOnly.ToString();
            if (eventDetails.DefendPlayerCount > eventDetails.DefendPlayerCountApprovedOnly && eventDetails.DefendRequiresApproval) defendTotal += "\uE000" + gold + "\uE000(+" + (eventDetails.DefendPlayerCount - eventDetails.DefendPlayerCountApprovedOnly) + ")\uE000" + white + "\uE000";
            AttackerPlayers.Text = attackTotal;
            DefenderPlayers.Text = defendTotal;
            // Troops per player are the side's maximum divided by half of MaxPlayers, times the
            // approved count. Example: a maximum of 500 with MaxPlayers 10 gives 5 per side and
            // 100 each, so 3 approved shows "300/500". Math.Max keeps the divisor at least 1 when
            // MaxPlayers is 0 or 1.
            AttackerTroops.Text = (eventDetails.AttackerTroopsMax / Math.Max(1, (eventDetails.MaxPlayers / 2)) * eventDetails.AttackPlayerCountApprovedOnly) + "/" + eventDetails.AttackerTroopsMax.ToString();
            // Integer division truncates. For example, 500 troops with MaxPlayers 6 gives 166 per
            // player, so 3 approved shows "498/500" rather than the full maximum.
            int defenderTroopsPerPlayer = eventDetails.DefenderTroopsMax / Math.Max(1, (eventDetails.MaxPlayers / 2));
            DefenderTroops.Text = (defenderTroopsPerPlayer * eventDetails.DefendPlayerCountApprovedOnly) + "/" + eventDetails.DefenderTroopsMax.ToString();

            // A start time now or in the past takes the "Already started" branch. Only a strictly
            // future start is formatted.
            TimeSpan timeUntil = eventDetails.WhenUtc - DateTime.UtcNow;
            if (timeUntil.TotalSeconds > 0)
            {
                // SpecifyKind marks the value as UTC. ConvertTimeFromUtc throws for a DateTime
                // whose Kind is Local, and this makes the conversion independent of how the DTO's
                // value was deserialised.
                DateTime whenLocal = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(eventDetails.WhenUtc, DateTimeKind.Utc), TimeZoneInfo.Local);
                // Compares calendar dates in local time. A start later today shows "Today HH:mm";
                // any other day shows day, month name and time, for example "27 May 08:00".
                if (whenLocal.Date != DateTime.Now.Date)
                {
                    string dst = "";
                    // The DST note appears only when the event's DST state differs from now's and
                    // a DST switch also happens between now and the same time tomorrow. Example:
                    // it is standard time now, tomorrow is DST and the event falls after the
                    // switch, so the text ends in " DST!".
                    if (whenLocal.IsDaylightSavingTime() != DateTime.Now.IsDaylightSavingTime() && DateTime.Now.IsDaylightSavingTime() != DateTime.Now.AddDays(1).IsDaylightSavingTime()) dst = whenLocal.IsDaylightSavingTime() ? " DST!" : " not DST!";
                    When.Text = whenLocal.ToString("d MMMM HH:mm") + dst;
                    // The longer dated text is given Normal sizing instead of NoWrap.
                    When.TextSizing = TextSizing.Normal;
                }
                else When.Text = "Today " + whenLocal.ToString("HH:mm");
                // The zone name follows the event's DST state, not the current one, so it matches
                // the time shown in When.
                TimeZoneLabel.Text = whenLocal.IsDaylightSavingTime() ? TimeZoneInfo.Local.DaylightName : TimeZoneInfo.Local.StandardName;
            }
            else
            {
                When.Text = "Already started";
                TimeZoneLabel.Text = "";
            }

            // The length is in whole minutes; the int cast drops any leftover seconds.
            int eventMaxMinutes = (int)(eventDetails.EndUtc - eventDetails.WhenUtc).TotalMinutes;
            // Builds an hours part and a minutes part, each omitted when zero. 90 gives "1 hour 30
            // minutes", 61 gives "1 hour 1 minute", 45 gives "45 minutes" and 120 gives only the
            // hours part, "2 hours". A length of 0 gives empty text.
            Length.Text = (eventMaxMinutes >= 60 ? (eventMaxMinutes / 60) + " hour" + (eventMaxMinutes >= 120 ? "s " : " ") : "") +
                (eventMaxMinutes % 60 == 0 ? "" : (eventMaxMinutes % 60) + " minute" + (eventMaxMinutes % 60 == 1 ? "" : "s"));

            // Chooses the message and colour from the viewer's relation to the event. Green is for
            // the owner, orange for a pending request and red for a requested team-2 entry. The
            // default case sets empty text.
            switch (eventDetails.QueryingPlayerStatus)
            {
                case ScheduledEventPlayerStatus.Owner:
                    // The comparison depends on enum declaration order: Invited or any status
                    // declared after it selects the reschedulable message; anything earlier
                    // selects the attacker message.
                    StatusMessage.Text = StringLookup.GetString(eventDetails.QueryingPlayerTeam1Status >= ScheduledEventPlayerTeamStatus.Invited ? StringID.BATTLE_YOUR_EVENT_RESCHEDULEABLE : StringID.BATTLE_YOUR_EVENT_ATTACKER);
                    StatusMessage.ForeColor = Color.Green;
                    break;
                case ScheduledEventPlayerStatus.Team1:
                    // The attacker-pending message wins when team 1 is pending, or when team 1 was
                    // kicked and team 2 is not pending. Otherwise the same test is run for team 2.
                    // Example: team 1 Kicked and team 2 PendingApproval fails the first test and
                    // shows the defender-pending text. With neither pending nor kicked, the text
                    // is cleared.
                    if (eventDetails.QueryingPlayerTeam1Status == ScheduledEventPlayerTeamStatus.PendingApproval || (eventDetails.QueryingPlayerTeam1Status == ScheduledEventPlayerTeamStatus.Kicked && eventDetails.QueryingPlayerTeam2Status != ScheduledEventPlayerTeamStatus.PendingApproval)) { StatusMessage.Text = StringLookup.GetString(StringID.BATTLE_ATTACKER_PENDING); StatusMessage.ForeColor = Color.Orange; }
                    else if (eventDetails.QueryingPlayerTeam2Status == ScheduledEventPlayerTeamStatus.PendingApproval || (eventDetails.QueryingPlayerTeam2Status == ScheduledEventPlayerTeamStatus.Kicked && eventDetails.QueryingPlayerTeam1Status != ScheduledEventPlayerTeamStatus.PendingApproval)) { StatusMessage.Text = StringLookup.GetString(StringID.BATTLE_DEFENDER_PENDING); StatusMessage.ForeColor = Color.Orange; }
                    else StatusMessage.Text = "";
                    break;
                case ScheduledEventPlayerStatus.Team2:
                    // The message is picked by whether the team 1 status is Approved; every other
                    // team 1 status gives the attacker-requested text. Both messages are shown in
                    // red.
                    StatusMessage.Text = StringLookup.GetString(eventDetails.QueryingPlayerTeam1Status == ScheduledEventPlayerTeamStatus.Approved ? StringID.BATTLE_REQUESTED_DEFENDER : StringID.BATTLE_REQUESTED_ATTACKER); StatusMessage.ForeColor = Color.Red;
                    break;
                default: StatusMessage.Text = ""; break;
            }
        }
    }
}
