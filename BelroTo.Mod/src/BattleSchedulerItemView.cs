/*
 * Builds one fixed-layout row of a battle schedule list and fills it from a
 * BattleSchedulerEventDto. The constructor lays out the labels and buttons at set pixel positions.
 * Setup sets the row's hover, press and click behaviour, writes the name, troop, loot and size
 * columns, and calls SetTimeRemaining and SetupButtonAndStatus. Those two can be called again
 * later to refresh the time text, the player count, the buttons and the status labels. The static
 * styles from SetupStyles and the GetJoinStatusForEvent delegate are shared inputs, so both must
 * be ready before Setup runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Gui1;

namespace BelroTo.Mod
{
    public class BattleSchedulerItemView : Control
    {
        /// <summary>
        /// Child controls created once in the constructor; Setup and the refresh methods only
        /// change their text, colour, style and visibility, never add or remove them.
        /// </summary>
        private Label BattleName;
        private Label TimeRemaining;
        private Label AttackTroops;
        private Label DefendTroops;
        private Label StatusMessage;
        private Label StatusMessage2;
        private Button ActionButton;
        private Button ActionButton2;
        private Button Players;
        private Label Loot;
        private Label MaxPlayers;

        /// <summary>
        /// Each button event cannot be listed from outside, so every handler attached through the
        /// SetOn methods is also recorded here, which lets those methods detach the handlers again
        /// later.
        /// </summary>
        private List<ControlEventHandler> ActionButtonEventHandlers = new List<ControlEventHandler>();
        private List<ControlEventHandler> ActionButton2EventHandlers = new List<ControlEventHandler>();
        private List<ControlEventHandler> PlayersEventHandlers = new List<ControlEventHandler>();

        /// <summary>
        /// Asked whether the querying player is signed up for the event; it is called without a
        /// null check in SetupButtonAndStatus on every refresh, and in SetTimeRemaining once the
        /// start time has passed, so it must be assigned before Setup.
        /// </summary>
        public GetJoinStatusFunction GetJoinStatusForEvent;

        /// <summary>
        /// Shared by every row and read only in SetupButtonAndStatus: on calls where it is true, a
        /// row whose approval conditions hold gets the dimmed style and darker count colours.
        /// </summary>
        public static Boolean FlashApprovalCycle = false;
        /// <summary>
        /// Created by SetupStyles; FlashedOnStyle is also the default style Setup gives the Players
        /// button, so SetupStyles has to run before any row is set up.
        /// </summary>
        public static Style FlashedOffStyle;
        public static Style FlashedOnStyle;

        /// <summary>
        /// Lays out a 1262 by 30 row. The data columns are anchored left and the status labels and
        /// action buttons are anchored right. Each text here is a placeholder that Setup and
        /// SetupButtonAndStatus overwrite.
        /// </summary>
        public BattleSchedulerItemView()
        {
            ControlStyle = null;
            Size = new Size(1262, 30);
            ContentMargin = new Padding(0);
            Anchor = AnchorStyle.TopHorizontal;

            BattleName = new Label();
            BattleName.Size = new Size(318, 23);
            BattleName.Position = new Point(10, 7);
            BattleName.Anchor = AnchorStyle.Left;
            BattleName.Text = "Battle Name Goes Here";
            BattleName.Font = Appearances.SongStd.Regular(20);
            BattleName.ForeColor = new Color(255, 255, 255, 255);
            BattleName.BackColor = new Color(0, 255, 255, 255);
            BattleName.TextSizing = TextSizing.ShrinkToFit;
            BattleName.TextAlign = Alignment.MiddleLeft;
            Children.Add(BattleName);

            TimeRemaining = new Label();
            TimeRemaining.Size = new Size(207, 23);
            TimeRemaining.Position = new Point(431, 8);
            TimeRemaining.Anchor = AnchorStyle.Left;
            TimeRemaining.Text = "00:00:00";
            TimeRemaining.Font = Appearances.SongStd.Regular(20);
            TimeRemaining.ForeColor = new Color(255, 255, 255, 255);
            TimeRemaining.BackColor = new Color(0, 255, 255, 255);
            TimeRemaining.TextSizing = TextSizing.ShrinkToFit;
            TimeRemaining.TextAlign = Alignment.MiddleLeft;
            Children.Add(TimeRemaining);

            AttackTroops = new Label();
            AttackTroops.Size = new Size(39, 28);
            AttackTroops.Position = new Point(638, 3);
            AttackTroops.Anchor = AnchorStyle.Left;
            AttackTroops.Text = "300";
            AttackTroops.Font = Appearances.SongStd.Regular(20);
            AttackTroops.ForeColor = new Color(255, 255, 255, 255);
            AttackTroops.BackColor = new Color(0, 255, 255, 255);
            AttackTroops.TextSizing = TextSizing.ShrinkToFit;
            AttackTroops.TextAlign = Alignment.MiddleLeft;
            Children.Add(AttackTroops);

            DefendTroops = new Label();
            DefendTroops.Size = new Size(39, 31);
            DefendTroops.Position = new Point(710, 0);
            DefendTroops.Anchor = AnchorStyle.Left;
            DefendTroops.Text = "300";
            DefendTroops.Font = Appearances.SongStd.Regular(20);
            DefendTroops.ForeColor = new Color(255, 255, 255, 255);
            DefendTroops.BackColor = new Color(0, 255, 255, 255);
            DefendTroops.TextSizing = TextSizing.ShrinkToFit;
            DefendTroops.TextAlign = Alignment.MiddleLeft;
            Children.Add(DefendTroops);

            StatusMessage = new Label();
            StatusMessage.Size = new Size(136, 23);
            StatusMessage.Position = new Point(1018, 7);
            StatusMessage.Anchor = AnchorStyle.Right;
            StatusMessage.Text = "Joining";
            StatusMessage.Font = Appearances.SongStd.Regular(16);
            StatusMessage.ForeColor = new Color(255, 0, 255, 0);
            StatusMessage.TextSizing = TextSizing.ShrinkToFit;
            StatusMessage.TextAlign = Alignment.MiddleRight;
            Children.Add(StatusMessage);

            StatusMessage2 = new Label();
            StatusMessage2.Size = new Size(197, 23);
            StatusMessage2.Position = new Point(1164, 7);
            StatusMessage2.Anchor = AnchorStyle.Right;
            StatusMessage2.Text = "Joining";
            StatusMessage2.Font = Appearances.SongStd.Regular(16);
            StatusMessage2.ForeColor = new Color(255, 0, 255, 0);
            StatusMessage2.TextSizing = TextSizing.ShrinkToFit;
            StatusMessage2.TextAlign = Alignment.MiddleLeft;
            Children.Add(StatusMessage2);

            // The two action buttons sit side by side at the right end: ActionButton at x 1159 and
            // ActionButton2 104 pixels to its left at x 1055, and SetupButtonAndStatus relabels
            // them depending on the player's status.
            ActionButton = new Button(Appearances.HudButtonSmallNoContentMargin);
            ActionButton.Size = new Size(104, 23);
            ActionButton.Position = new Point(1159, 5);
            ActionButton.Anchor = AnchorStyle.Right;
            ActionButton.Text = "JOIN";
            ActionButton.Font = Appearances.SongStd.Regular(16);
            ActionButton.ForeColor = new Color(255, 255, 255, 255);
            ActionButton.TextSizing = TextSizing.ShrinkToFit;
            ActionButton.TextAlign = Alignment.MiddleCenter;
            Children.Add(ActionButton);

            ActionButton2 = new Button(Appearances.HudButtonSmallNoContentMargin);
            ActionButton2.Size = new Size(104, 23);
            ActionButton2.Position = new Point(1055, 5);
            ActionButton2.Anchor = AnchorStyle.Right;
            ActionButton2.Text = "ATTACK";
            ActionButton2.Font = Appearances.SongStd.Regular(16);
            ActionButton2.ForeColor = new Color(255, 255, 255, 255);
            ActionButton2.TextSizing = TextSizing.ShrinkToFit;
            ActionButton2.TextAlign = Alignment.MiddleCenter;
            Children.Add(ActionButton2);

            // Unlike the other count columns, the player count is a button, so it can carry its
            // own click handler through SetOnPlayersClicked and its own style from
            // SetupButtonAndStatus.
            Players = new Button(Appearances.HudButtonSmallNoContentMargin);
            Players.Size = new Size(93, 23);
            Players.Position = new Point(333, 8);
            Players.Anchor = AnchorStyle.Left;
            Players.Text = "0";
            Players.Font = Appearances.SongStd.Regular(18);
            Players.ForeColor = new Color(255, 255, 255, 255);
            Players.TextSizing = TextSizing.ShrinkToFit;
            Players.TextAlign = Alignment.MiddleCenter;
            Children.Add(Players);

            Loot = new Label();
            Loot.Size = new Size(39, 33);
            Loot.Position = new Point(788, -2);
            Loot.Anchor = AnchorStyle.Left;
            Loot.Text = "1/5";
            Loot.Font = Appearances.SongStd.Regular(20);
            Loot.ForeColor = new Color(255, 255, 255, 255);
            Loot.BackColor = new Color(0, 255, 255, 255);
            Loot.TextSizing = TextSizing.ShrinkToFit;
            Loot.TextAlign = Alignment.MiddleLeft;
            Children.Add(Loot);

            MaxPlayers = new Label();
            MaxPlayers.Size = new Size(68, 31);
            MaxPlayers.Position = new Point(861, 0);
            MaxPlayers.Anchor = AnchorStyle.Left;
            MaxPlayers.Text = "12v12";
            MaxPlayers.Font = Appearances.SongStd.Regular(20);
            MaxPlayers.ForeColor = new Color(255, 255, 255, 255);
            MaxPlayers.BackColor = new Color(0, 255, 255, 255);
            MaxPlayers.TextSizing = TextSizing.ShrinkToFit;
            MaxPlayers.TextAlign = Alignment.MiddleLeft;
            Children.Add(MaxPlayers);
        }

        /// <summary>
        /// With removeAllExisting true (the default), every handler added earlier through this
        /// method is detached before the new one is attached, so the button ends up with only this
        /// handler; passing null in that mode just clears them. With false, earlier handlers stay
        /// and only an earlier copy of this same handler is removed first, so it is never attached
        /// twice.
        /// </summary>
        public void SetOnActionButtonClicked(ControlEventHandler handler, Boolean removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var otherHandler in ActionButtonEventHandlers) this.ActionButton.Click -= otherHandler;
                ActionButtonEventHandlers.Clear();
            }
            else
            {
                if (ActionButtonEventHandlers.Contains(handler))
                {
                    this.ActionButton.Click -= handler;
                    ActionButtonEventHandlers.Remove(handler);
                }
            }

            // A null handler is neither attached nor recorded, so the list only ever holds
            // handlers that are really attached to the event.
            if (handler != null)
            {
                this.ActionButton.Click += handler;
                ActionButtonEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Same replace-or-add rules as SetOnActionButtonClicked, applied to ActionButton2 and its
        /// own handler list.
        /// </summary>
        public void SetOnActionButton2Clicked(ControlEventHandler handler, Boolean removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var otherHandler in ActionButton2EventHandlers) this.ActionButton2.Click -= otherHandler;
                ActionButton2EventHandlers.Clear();
            }
            else
            {
                if (ActionButton2EventHandlers.Contains(handler))
                {
                    this.ActionButton2.Click -= handler;
                    ActionButton2EventHandlers.Remove(handler);
                }
            }

            if (handler != null)
            {
                this.ActionButton2.Click += handler;
                ActionButton2EventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Same replace-or-add rules as SetOnActionButtonClicked, applied to the Players count
        /// button and its own handler list.
        /// </summary>
        public void SetOnPlayersClicked(ControlEventHandler handler, Boolean removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var otherHandler in PlayersEventHandlers) this.Players.Click -= otherHandler;
                PlayersEventHandlers.Clear();
            }
            else
            {
                if (PlayersEventHandlers.Contains(handler))
                {
                    this.Players.Click -= handler;
                    PlayersEventHandlers.Remove(handler);
                }
            }

            if (handler != null)
            {
                this.Players.Click += handler;
                PlayersEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Picks one text for the time column. It shows "Ending" within four minutes of the end,
        /// then a start date or countdown before the start, and after the start either how many
        /// players are still missing or "Started". A null DTO leaves the label unchanged.
        /// </summary>
        public void SetTimeRemaining(BattleSchedulerEventDto data)
        {
            if (data != null)
            {
                // Checked before the start time, so an event that ends within four minutes reads
                // "Ending" even if its start time is still ahead.
                if (data.EndUtc < DateTime.UtcNow.AddMinutes(4))
                {
                    TimeRemaining.Text = "Ending";
                    return;
                }

                var remaining = data.WhenUtc - DateTime.UtcNow;
                if (remaining.TotalSeconds > 0)
                {
                    // WhenUtc is marked as UTC before conversion, so the result is in local time
                    // even if the DTO's DateTime carries an unspecified kind.
                    var convertedTime = TimeZoneInfo.ConvertTimeFromUtc(
                        DateTime.SpecifyKind(data.WhenUtc, DateTimeKind.Utc),
                        TimeZoneInfo.Local);
                    if (remaining.TotalHours >= 1)
                    {
                        // Compares only the day of the month against local now, so a start exactly
                        // one month later on the same day number would still count as today.
                        if (convertedTime.Day != DateTime.Now.Day)
                        {
                            var dstOrNot = "";
                            // The DST marker is added only when the start's DST flag differs from
                            // now and DST also changes between now and the same time tomorrow,
                            // meaning a switch falls within the next day; otherwise the date is
                            // shown plain, such as "14 March 19:30".
                            if (convertedTime.IsDaylightSavingTime() !=
                                DateTime.Now.IsDaylightSavingTime())
                            {
                                if (DateTime.Now.IsDaylightSavingTime() !=
                                    DateTime.Now.AddDays(1).IsDaylightSavingTime())
                                {
                                    dstOrNot = convertedTime.IsDaylightSavingTime() ? " DST!" : " not DST!";
                                }
                            }

                            TimeRemaining.Text = convertedTime.ToString("d MMMM HH:mm") + dstOrNot;
                        }
                        else
                        {
                            TimeRemaining.Text = "Today " + convertedTime.ToString("HH:mm");
                        }
                    }
                    else
                    {
                        // Reached only when under an hour remains, so the Minutes and Seconds
                        // components are the whole remainder: 45 minutes 7 seconds shows "Starts
                        // in 45m 07s".
                        TimeRemaining.Text = String.Format("Starts in {0:0}m {1:00}s", remaining.Minutes,
                            remaining.Seconds);
                    }
                }
                else
                {
                    // The required count is looked up by the server type's integer value, so every
                    // ServerType value must have an entry in RequiredPlayersPerServer. Example: 10
                    // required and 7 signed up gives 3, which drops to 2 if the player has not
                    // declined and the delegate reports them signed up, showing "2 more needed".
                    var playersNeeded = BattlegroundsConstants.Server.RequiredPlayersPerServer[
                        (int)data.ServerType] - data.SignedUpPlayerCount;
                    if (data.QueryingPlayerStatus != ScheduledEventPlayerStatus.Declined)
                    {
                        if (GetJoinStatusForEvent(data))
                        {
                            playersNeeded--;
                        }
                    }

                    // Zero or a negative count, when as many players as required or more have
                    // signed up, shows "Started".
                    if (playersNeeded > 0)
                    {
                        TimeRemaining.Text = playersNeeded.ToString() + " more needed";
                    }
                    else
                    {
                        TimeRemaining.Text = "Started";
                    }
                }
            }
        }

        /// <summary>
        /// Only Conquest has an explicit text; every other server type is shown by its enum name.
        /// </summary>
        private static String GetServerTypeDisplayName(ServerType type)
        {
            if (type == ServerType.Conquest) return "Conquest";
            return type.ToString();
        }

        /// <summary>
        /// Builds the two shared styles for the Players button from the same sliced, tiled
        /// gold-border images with zero margins. They differ only in tint: the off style has every
        /// one of its nine skin pieces tinted half-transparent white, and the on style keeps the
        /// skin's own tint.
        /// </summary>
        public static void SetupStyles()
        {
            FlashedOffStyle = new Style();
            FlashedOffStyle.Skin = Skin.CreateSlicedTiled(16f, 16f,
                "/mod/ui/elements/buttons/goldborder/",
                false,
                -8f, -8f,
                false);
            FlashedOffStyle.Skin.InnerMargin = new Padding(0);
            FlashedOffStyle.Skin.ContentMargin = new Padding(0);
            // The chained assignment gives the same half-alpha white tint to all eight edge and
            // corner pieces and the inner piece at once.
            FlashedOffStyle.Skin.Left.Tint = FlashedOffStyle.Skin.TopLeft.Tint = FlashedOffStyle.Skin.Top.Tint =
                FlashedOffStyle.Skin.TopRight.Tint = FlashedOffStyle.Skin.Right.Tint =
                    FlashedOffStyle.Skin.BottomRight.Tint =
                        FlashedOffStyle.Skin.Bottom.Tint = FlashedOffStyle.Skin.BottomLeft.Tint =
                            FlashedOffStyle.Skin.Inner.Tint = Color.White.Alpha(0.5f);

            FlashedOnStyle = new Style();
            FlashedOnStyle.Skin = Skin.CreateSlicedTiled(16f, 16f,
                "/mod/ui/elements/buttons/goldborder/",
                false,
                -8f, -8f,
                false);
            FlashedOnStyle.Skin.InnerMargin = new Padding(0);
            FlashedOnStyle.Skin.ContentMargin = new Padding(0);
        }

        /// <summary>
        /// Sets up the row for one event. The row gets a transparent hover and a half-grey pressed
        /// look, and clicking it marks it selected. The title, troop, size and loot columns are
        /// filled by event source, and then the time, buttons and status are refreshed. Each call
        /// adds another selection click handler to the row.
        /// </summary>
        public void Setup(BattleSchedulerEventDto data)
        {
            var styles = new StyleCollection
            {
                [StyleState.Hover] = new Style
                {
                    BackColor = Color.Transparent
                },
                [StyleState.Pressed] = new Style
                {
                    BackColor = Color.Gray.Alpha(0.5f)
                },
            };
            Appearance = new Appearance
            {
                Control = styles,
                Container = styles,
            };

            Click += sender => { sender.Selected = true; };

            // Every label gets SuppressedInput, while the Players button and the two action
            // buttons are left out, so those three keep their own click handling.
            this.BattleName.SuppressedInput = true;
            this.TimeRemaining.SuppressedInput = true;
            this.Loot.SuppressedInput = true;
            this.AttackTroops.SuppressedInput = true;
            this.DefendTroops.SuppressedInput = true;
            this.StatusMessage.SuppressedInput = true;
            this.StatusMessage2.SuppressedInput = true;

            SetTimeRemaining(data);

            // The event source decides the title and which columns are used. Challenge and
            // festival rows clear the troop columns and show MaxPlayers as one number. Any other
            // source keeps the constructor's placeholder texts in these columns.
            switch (data.Source)
            {
                case ScheduledBattleSource.PlayerChallenge:
                    this.BattleName.Text = data.InitiatingPlayerName + "'s " + GetServerTypeDisplayName(data.ServerType);
                    this.AttackTroops.Text = "";
                    this.DefendTroops.Text = "";
                    this.MaxPlayers.Text = data.MaxPlayers.ToString();
                    break;
                case ScheduledBattleSource.AutoFestival:
                    this.BattleName.Text = data.EventName;
                    this.AttackTroops.Text = "";
                    this.DefendTroops.Text = "";
                    this.MaxPlayers.Text = data.MaxPlayers.ToString();
                    break;
                case ScheduledBattleSource.TownRaid:
                    this.BattleName.Text = (data.IsAmbush ? "Ambush on " : "Battle of ") + data.EventName;
                    this.AttackTroops.Text = data.AttackerTroopsMax.ToString();
                    this.DefendTroops.Text = data.DefenderTroopsMax.ToString();
                    // A town raid shows MaxPlayers as two equal sides using integer division: 24
                    // gives "12v12", and an odd 25 also gives "12v12".
                    this.MaxPlayers.Text = (data.MaxPlayers / 2).ToString() + "v" + (data.MaxPlayers / 2).ToString();
                    break;
                default:
                    break;
            }

            // A loot level above zero is shown out of five, so 3 gives "3/5"; zero or a negative
            // value leaves the column blank.
            if (data.LootLevel > 0)
            {
                this.Loot.Text = data.LootLevel.ToString() + "/5";
            }
            else
            {
                this.Loot.Text = "";
            }

            // Gives the Players button FlashedOnStyle as its default look; SetupButtonAndStatus
            // then sets its ControlStyle on each call, either the same style or FlashedOffStyle.
            Players.Appearance = new Appearance()
            {
                Control = new StyleCollection
                {
                    Default = FlashedOnStyle
                }
            };

            SetupButtonAndStatus(data);
        }

        /// <summary>
        /// Only hides the two action buttons; their handlers, texts and the status labels are
        /// untouched, and the next SetupButtonAndStatus call may show them again.
        /// </summary>
        public void HideButtons()
        {
            this.ActionButton.Visible = false;
            this.ActionButton2.Visible = false;
        }

        /// <summary>
        /// Refreshes the player count, both action buttons and both status labels from the event
        /// and the player's status. Both messages start empty, each branch may set one or both, and
        /// the final step shows a label only if its message is non-empty. This means every call
        /// resets stale text and visibility from an earlier refresh.
        /// </summary>
        public void SetupButtonAndStatus(BattleSchedulerEventDto data)
        {
            var signedUp = GetJoinStatusForEvent(data);
            var statusMessage1 = "";
            var statusMessage2 = "";
            // For a signed-up player the first status reads "Waiting" while sign-ups are below the
            // required count for the server type and "Joining" once they reach it; for example, 10
            // required and 10 signed up gives "Joining".
            if (signedUp)
            {
                if (BattlegroundsConstants.Server.RequiredPlayersPerServer[(int)data.ServerType] -
                    data.SignedUpPlayerCount > 0)
                    statusMessage1 = "Waiting";
                else
                    statusMessage1 = "Joining";
                StatusMessage.ForeColor = Color.Green;
            }

            // With predetermined teams the button shows attackers against defenders using the
            // approved counts, plus any pending counts. Otherwise it shows the single sign-up
            // total with the on style.
            if (data.IsPredeterminedTeams)
            {
                var pendingColour = "0xFFB08888";
                var approvedColour = "0xFFFFFFFF";
                if (FlashApprovalCycle)
                {
                    // The dim look applies only on flash calls, and only when the player is
                    // approving for a side that needs approval, has sign-ups still unapproved, and
                    // has fewer players than the other side plus MaxRaidTeamDifference. Both sides
                    // are checked, so either one can trigger it.
                    if ((data.QueryingPlayerTeam1Status == ScheduledEventPlayerTeamStatus.Approving &&
                         data.AttackRequiresApproval &&
                         data.AttackPlayerCount > data.AttackPlayerCountApprovedOnly &&
                         data.AttackPlayerCount < data.DefendPlayerCount + BattlegroundsConstants.Server.MaxRaidTeamDifference) ||
                        (data.QueryingPlayerTeam2Status == ScheduledEventPlayerTeamStatus.Approving &&
                         data.DefendRequiresApproval &&
                         data.DefendPlayerCount > data.DefendPlayerCountApprovedOnly &&
                         data.DefendPlayerCount < data.AttackPlayerCount + BattlegroundsConstants.Server.MaxRaidTeamDifference)
                      )
                    {
                        this.Players.ControlStyle = FlashedOffStyle;
                        pendingColour = "0xFF804444";
                        approvedColour = "0xFF808080";
                    }
                    else
                    {
                        this.Players.ControlStyle = FlashedOnStyle;
                    }
                }
                else
                {
                    this.Players.ControlStyle = FlashedOnStyle;
                }

                // The approved count is shown first, and pending sign-ups are added as "(+n)" in
                // pendingColour. Example: 5 approved out of 8 on attack with approval needed gives
                // 5(+3).
                var attackers = "" + approvedColour + "" + data.AttackPlayerCountApprovedOnly.ToString();
                if (data.AttackPlayerCount > data.AttackPlayerCountApprovedOnly && data.AttackRequiresApproval)
                    attackers += "" + pendingColour + "(+" + (data.AttackPlayerCount -
                                                        data.AttackPlayerCountApprovedOnly) +
                                 ")" + approvedColour + "";
                var defenders = "" + approvedColour + "" + data.DefendPlayerCountApprovedOnly.ToString();
                if (data.DefendPlayerCount > data.DefendPlayerCountApprovedOnly && data.DefendRequiresApproval)
                    defenders += "" + pendingColour + "(+" + (data.DefendPlayerCount -
                                                        data.DefendPlayerCountApprovedOnly) +
                                 ")" + approvedColour + "";
                this.Players.Text = attackers + "v" + defenders;
            }
            else
            {
                var playerCount = data.SignedUpPlayerCount;
                this.Players.Text = playerCount.ToString();
                this.Players.ControlStyle = FlashedOnStyle;
            }

            // Eight minutes before the end the whole action area is hidden. Because
            // SetTimeRemaining only switches to "Ending" at four minutes, there is a window where
            // the time still shows but no buttons or status do.
            if (data.EndUtc < DateTime.UtcNow.AddMinutes(8))
            {
                statusMessage1 = "";
                statusMessage2 = "";
                this.ActionButton.Visible = false;
                this.StatusMessage.Visible = false;
                this.ActionButton2.Visible = false;
                this.StatusMessage2.Visible = false;
            }
            else if (signedUp)
            {
                this.ActionButton.Text = "CANCEL";
                this.ActionButton.Visible = true;
                this.ActionButton2.Visible = false;
            }
            else
            {
                // A player who declined earlier can act again through one button, which reads
                // LEAVE before the start and JOIN after it.
                if (data.QueryingPlayerStatus == ScheduledEventPlayerStatus.Declined)
                {
                    this.ActionButton.Text = (data.WhenUtc - DateTime.UtcNow).TotalSeconds > 0 ? "LEAVE" : "JOIN";
                    this.ActionButton.Visible = true;
                    this.ActionButton2.Visible = false;
                }
                else if (data.QueryingPlayerStatus == ScheduledEventPlayerStatus.NotInvolvedYet)
                {
                    // For a player not yet involved, predetermined teams offer DEFEND on
                    // ActionButton and ATTACK on ActionButton2 before the start. Each is hidden if
                    // the player's status for that team is Declined.
                    if (data.IsPredeterminedTeams)
                    {
                        if ((data.WhenUtc - DateTime.UtcNow).TotalSeconds > 0)
                        {
                            this.ActionButton.Text = "DEFEND";
                            this.ActionButton.Visible = data.QueryingPlayerTeam2Status != ScheduledEventPlayerTeamStatus.Declined;
                            this.ActionButton2.Text = "ATTACK";
                            this.ActionButton2.Visible = data.QueryingPlayerTeam1Status != ScheduledEventPlayerTeamStatus.Declined;
                        }
                        else if (data.IsPotentiallyLateJoinableEvent())
                        {
                            this.ActionButton.Text = "DEFEND";
                            this.ActionButton.Visible = data.QueryingPlayerTeam2Status != ScheduledEventPlayerTeamStatus.Declined;
                            this.ActionButton2.Visible = false;
                        }
                        else
                        {
                            this.ActionButton.Visible = false;
                            this.ActionButton2.Visible = false;
                            statusMessage1 = "Too late to sign up";
                            StatusMessage.ForeColor = Color.Orange;
                        }
                    }
                    else
                    {
                        // Events without set teams have one button, SIGN UP before the start and
                        // JOIN after it.
                        this.ActionButton.Text = (data.WhenUtc - DateTime.UtcNow).TotalSeconds > 0 ? "SIGN UP" : "JOIN";
                        this.ActionButton.Visible = true;
                        this.ActionButton2.Visible = false;
                    }
                }
                else if (data.QueryingPlayerStatus == ScheduledEventPlayerStatus.UnapprovedSignup)
                {
                    statusMessage1 = "Waiting for approval";
                    this.ActionButton.Text = "LEAVE";
                    this.ActionButton.Visible = true;
                    this.ActionButton2.Visible = false;
                    StatusMessage.ForeColor = Color.Green;
                }
                else if (data.QueryingPlayerStatus == ScheduledEventPlayerStatus.Kicked)
                {
                    // Team 1 is checked first, so a player kicked or still approving on both teams
                    // counts only as kicked from attack; the defend side is then offered again
                    // below if it was not declined.
                    var attackKicked = false;
                    var defendKicked = false;
                    if (data.QueryingPlayerTeam1Status == ScheduledEventPlayerTeamStatus.Kicked ||
                        data.QueryingPlayerTeam1Status == ScheduledEventPlayerTeamStatus.Approving)
                    {
                        attackKicked = true;
                    }
                    else if (data.QueryingPlayerTeam2Status == ScheduledEventPlayerTeamStatus.Kicked ||
                             data.QueryingPlayerTeam2Status == ScheduledEventPlayerTeamStatus.Approving)
                    {
                        defendKicked = true;
                    }

                    if (attackKicked)
                    {
                        statusMessage1 = "Attack Declined";
                        StatusMessage.ForeColor = Color.Red;
                    }
                    else if (defendKicked)
                    {
                        statusMessage2 = "Defend Declined";
                        StatusMessage2.ForeColor = Color.Red;
                    }


                    // Before the start, the side the player was kicked from loses its button and a
                    // Declined team status also hides a button. After the start both buttons go. A
                    // player kicked from attack then sees "Too late to defend" beside "Attack
                    // Declined", and any other kicked player sees "Too late to attack", which is
                    // put in the first label.
                    if ((data.WhenUtc - DateTime.UtcNow).TotalSeconds > 0)
                    {
                        this.ActionButton.Text = "DEFEND";
                        this.ActionButton2.Text = "ATTACK";
                        this.ActionButton.Visible = !defendKicked && data.QueryingPlayerTeam2Status !=
                                                    ScheduledEventPlayerTeamStatus.Declined;
                        this.ActionButton2.Visible = !attackKicked && data.QueryingPlayerTeam1Status !=
                                                     ScheduledEventPlayerTeamStatus.Declined;
                    }
                    else
                    {
                        this.ActionButton.Visible = false;
                        this.ActionButton2.Visible = false;

                        if (attackKicked)
                        {
                            statusMessage2 = "Too late to defend";
                            StatusMessage2.ForeColor = Color.Orange;
                        }
                        else
                        {
                            statusMessage1 = "Too late to attack";
                            StatusMessage.ForeColor = Color.Orange;
                        }
                    }
                }
                else
                {
                    this.ActionButton.Visible = false;
                    this.ActionButton2.Visible = false;
                }
            }

            // An empty message hides its label instead of showing a blank one, so text from an
            // earlier refresh cannot stay visible.
            if (!String.IsNullOrEmpty(statusMessage1))
            {
                this.StatusMessage.Visible = true;
                this.StatusMessage.Text = statusMessage1;
            }
            else
            {
                this.StatusMessage.Visible = false;
            }

            if (!String.IsNullOrEmpty(statusMessage2))
            {
                this.StatusMessage2.Visible = true;
                this.StatusMessage2.Text = statusMessage2;
            }
            else
            {
                this.StatusMessage2.Visible = false;
            }
        }
    }
}
