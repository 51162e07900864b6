/*
 * Shows the end-of-raid results window. The constructor attaches the hidden panel to NewGui and
 * subscribes Update to every game frame. Nothing is visible until SetActive is called with an
 * EndScreenParams. SetActive closes or disables other in-game UI and builds a Summary tab from the
 * parameters. It also builds a Scoreboard tab that hosts the shared scoreboard control, turns off
 * popups and the health bar, and finally shows the panel. From then on, Update forces the mouse on
 * and blocks attacks on every frame, and nothing in this class sets active back to false.
 */
using BelroTo.Common;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    /// <summary>
    /// These defaults apply whenever a caller leaves the fields unset: an empty target name and loss
    /// counts of -1, which hide the loss entries.
    /// </summary>
    public class EndScreenParams
    {
        /// <summary>
        /// Only the exact value "Ambush" replaces the whole heading. Any other value gives "Battle
        /// for " plus the name; for example, "Keep" becomes "Battle for Keep", and the empty
        /// default becomes "Battle for ".
        /// </summary>
        public string TargetName = "";
        public bool Victory;
        public int XP;
        /// <summary>
        /// Loss counts are shown when they are zero or more, so 0 still shows "Attackers 0". Only a
        /// negative value, such as this -1 default, hides the entry.
        /// </summary>
        public int AttackersTroopsLost = -1;
        public int DefendersTroopsLost = -1;
        /// <summary>
        /// Coins and XP are always shown, even at 0. Troops and each chest count are shown only
        /// when greater than 0.
        /// </summary>
        public int Coins;
        public int Troops;
        public int CommonChests;
        public int UncommonChests;
        public int RareChests;
        public int RoyalChests;
    }

    public class RaidEndPanel: Control
    {
        /// <summary>
        /// Created in SetActive rather than in the constructor, so it stays null until the panel is
        /// first activated.
        /// </summary>
        private TabControl _tabs;
        /// <summary>
        /// Shared width for the panel itself and for most section rows and value labels.
        /// </summary>
        const float WIDTH = 1264;
        public RaidEndPanel()
        {
            this.ControlStyle = Appearances.WindowThinBorderWithBarAndRivets;
            Size = new Size(WIDTH, 775);
            Anchor = AnchorStyle.Top;
            // Starts hidden. SetActive sets Visible to true only after every child has been built
            // and added.
            Visible = false;

            // Attached to NewGui once at construction, centred with 50 of top padding. Later,
            // SetActive only has to fill in the content and toggle visibility.
            BelroTo.Game.NewGui.Add(this, Alignment.MiddleCenter, new Padding(0, 50.0f, 0.0f, 0.0f));

            // Registered once here, so Update runs on every frame for the panel's lifetime. It
            // only acts once active is set.
            BattleEvent.GameFrameStarted(new FrameEventHandler(Update), true);
        }

        /// <summary>
        /// Set only by SetActive and never cleared here; it gates the per-frame work in Update.
        /// </summary>
        private bool active;

        public void SetActive(EndScreenParams end_params)
        {
            active = true;

            // Null-conditional calls skip any of these subsystems that is absent. QuestLog needs
            // an explicit check because a property assignment cannot use ?.
            BelroTo.Game.GeneralClientMessages?.Disable();
            BelroTo.Game.EmoteCommands?.CloseMenu();
            BelroTo.Game.VoiceCommands?.CloseMenu();
            BelroTo.Game.IngameChatModular?.DisableChat();
            if(BelroTo.Game.QuestLog != null)
            {
                BelroTo.Game.QuestLog.Visible = false;
            }

            _tabs = new TabControl(Appearances.TabControlTopButtons)
            {
                ShowDisabledTab = true,
                TabAlignment = TabAlignment.Center,
                Dock = DockStyle.Fill
            };

            // Summary tab content. Its sections stack top to bottom in the order they are added
            // near the end of this method.
            FlowLayoutPanel score_summary = new FlowLayoutPanel()
            {
                Text = "Summary",
                Padding = new Padding(75, 25, 75, 0),
                FlowDirection = FlowDirection.TopToBottom,
                WidthTransform = DimensionTransform.Fill
            };

            string attackName = "Battle for " + end_params.TargetName;
            if(end_params.TargetName == "Ambush")
            {
                attackName = "Ambush";
            }
            Label battleForTarget = new Label
            {
                Text = attackName,
                ForeColor = Color.White,
                Font = Appearances.SongStd.Regular(30),
                Padding = new Padding(30, 0, 30, 0),
                BackColor = Color.Black.Alpha(0.6f),
                Size = new Size(1214f, 40f),
                Dock = DockStyle.Top,
                TextAlign = Alignment.MiddleCenter,
                TextSizing = TextSizing.None
            };
            // The outcome is decided only by Victory, with no third state. False always shows
            // "DEFEAT".
            Label outcome = new Label
            {
                Text = end_params.Victory ? "VICTORY" : "DEFEAT",
                ForeColor = new Color(225, 91, 8),
                Font = Appearances.SongStd.Regular(85),
                Size = new Size(WIDTH, 200),
                Dock = DockStyle.Top,
                TextAlign = Alignment.MiddleCenter,
                TextSizing = TextSizing.None
            };
            Label troopsLostLabel = new Label
            {
                Text = "Troops Lost",
                ForeColor = new Color(170, 170, 170),
                Padding = new Padding(30, 0, 30, 0),
                BackColor = Color.Black.Alpha(0.6f),
                Size = new Size(1214f, 40f),
                Font = Appearances.SongStd.Regular(30),
                Dock = DockStyle.Top,
                TextAlign = Alignment.MiddleCenter,
                TextSizing = TextSizing.None
            };
            // The loss row stays 150 high even when both counts are negative and it has no
            // children, so the header above it is still shown.
            FlowLayoutPanel troopsLost = new FlowLayoutPanel
            {
                Size = new Size(WIDTH, 150),
                FlowDirection = FlowDirection.LeftToRight,
                WidthTransform = DimensionTransform.FillSpace
            };
            if (end_params.AttackersTroopsLost >= 0)
            {
                Label attackersTroopsLost = new Label
                {
                    Text = "Attackers " + TextHelper.GetColor(Color.White) + end_params.AttackersTroopsLost,
                    ForeColor = new Color(255, 78, 78),
                    Font = Appearances.SongStd.Regular(40),
                    Size = new Size(WIDTH, 150),
                    Dock = DockStyle.Top,
                    TextAlign = Alignment.MiddleCenter,
                    TextSizing = TextSizing.None
                };
                troopsLost.Children.Add(attackersTroopsLost);
            }
            if (end_params.DefendersTroopsLost >= 0)
            {
                Label defendersTroopsLost = new Label
                {
                    Text = "Defenders " + TextHelper.GetColor(Color.White) + end_params.DefendersTroopsLost,
                    ForeColor = new Color(146, 146, 255),
                    Font = Appearances.SongStd.Regular(40),
                    Size = new Size(WIDTH, 150),
                    Dock = DockStyle.Top,
                    TextAlign = Alignment.MiddleCenter,
                    TextSizing = TextSizing.None
                };
                troopsLost.Children.Add(defendersTroopsLost);
            }

            Label rewardsLabel = new Label
            {
                Text = "Rewards",
                ForeColor = new Color(170, 170, 170),
                Padding = new Padding(30, 0, 30, 0),
                BackColor = Color.Black.Alpha(0.6f),
                Size = new Size(1214f, 40f),
                Font = Appearances.SongStd.Regular(30),
                Dock = DockStyle.Top,
                TextAlign = Alignment.MiddleCenter,
                TextSizing = TextSizing.None
            };
            // Coins and XP labels are always added here. A Troops label joins them only when
            // Troops is greater than 0, so this row holds two or three entries.
            FlowLayoutPanel coinsAndXP = new FlowLayoutPanel
            {
                Size = new Size(964, 80),
                FlowDirection = FlowDirection.LeftToRight,
                WidthTransform = DimensionTransform.FillSpace
            };
            Label coinsGained = new Label
            {
                Text = "Coins Gained " + TextHelper.GetColor(new Color(255, 214, 0)) + end_params.Coins,
                ForeColor = Color.White,
                Font = Appearances.SongStd.Regular(30),
                Size = new Size(WIDTH, 80),
                Dock = DockStyle.Top,
                TextAlign = Alignment.MiddleCenter,
                TextSizing = TextSizing.None
            };
            Label xpGained = new Label
            {
                Text = "XP Gained " + TextHelper.GetColor(new Color(255, 214, 0)) + end_params.XP,
                ForeColor = Color.White,
                Font = Appearances.SongStd.Regular(30),
                Size = new Size(WIDTH, 80),
                Dock = DockStyle.Top,
                TextAlign = Alignment.MiddleCenter,
                TextSizing = TextSizing.None
            };
            coinsAndXP.Children.Add(
                coinsGained,
                xpGained
            );
            if (end_params.Troops > 0)
            {
                Label gainedTroops = new Label
                {
                    Text = "Troops Gained " + TextHelper.GetColor(new Color(255, 214, 0)) + end_params.Troops,
                    ForeColor = Color.White,
                    Font = Appearances.SongStd.Regular(30),
                    Size = new Size(WIDTH, 80),
                    Dock = DockStyle.Top,
                    TextAlign = Alignment.MiddleCenter,
                    TextSizing = TextSizing.None
                };
                coinsAndXP.Children.Add(gainedTroops);
            }


            FlowLayoutPanel allChests = new FlowLayoutPanel
            {
                Size = new Size(WIDTH, 50),
                FlowDirection = FlowDirection.LeftToRight,
                WidthTransform = DimensionTransform.FillSpace
            };
            var chestPlaceholder = new Label 
            { 
                Size = new Size(WIDTH, 40) 
            };
            // Each chest tier is added only when its count is greater than 0. When every count is
            // 0, the chest row is left empty.
            if (end_params.CommonChests > 0)
            {
                Label commonChests = new Label
                {
                    Text = "Common Chests " + TextHelper.GetColor(new Color(255, 214, 0)) + end_params.CommonChests,
                    ForeColor = Color.White,
                    Font = Appearances.SongStd.Regular(25),
                    Size = new Size(WIDTH, 50),
                    Dock = DockStyle.Top,
                    TextAlign = Alignment.MiddleCenter,
                    TextSizing = TextSizing.None
                };
                allChests.Children.Add(commonChests);
            }
            if (end_params.UncommonChests > 0)
            {
                Label uncommonChests = new Label
                {
                    Text = "Uncommon Chests " + TextHelper.GetColor(new Color(255, 214, 0)) + end_params.UncommonChests,
                    ForeColor = Color.White,
                    Font = Appearances.SongStd.Regular(25),
                    Size = new Size(WIDTH, 50),
                    Dock = DockStyle.Top,
                    TextAlign = Alignment.MiddleCenter,
                    TextSizing = TextSizing.None
                };
                allChests.Children.Add(uncommonChests);
            }
            if (end_params.RareChests > 0)
            {
                Label rareChests = new Label
                {
                    Text = "Rare Chests " + TextHelper.GetColor(new Color(255, 214, 0)) + end_params.RareChests,
                    ForeColor = Color.White,
                    Font = Appearances.SongStd.Regular(25),
                    Size = new Size(WIDTH, 50),
                    Dock = DockStyle.Top,
                    TextAlign = Alignment.MiddleCenter,
                    TextSizing = TextSizing.None
                };
                allChests.Children.Add(rareChests);
            }
            if (end_params.RoyalChests > 0)
            {
                Label royalChests = new Label
                {
                    Text = "Royal Chests " + TextHelper.GetColor(new Color(255, 214, 0)) + end_params.RoyalChests,
                    ForeColor = Color.White,
                    Font = Appearances.SongStd.Regular(25),
                    Size = new Size(WIDTH, 50),
                    Dock = DockStyle.Top,
                    TextAlign = Alignment.MiddleCenter,
                    TextSizing = TextSizing.None
                };
                allChests.Children.Add(royalChests);
            }
            // The add order sets the vertical order: heading, outcome, loss header, losses, reward
            // header, coins/XP/troops, chests.
            score_summary.Children.Add(
                battleForTarget,
                outcome,
                troopsLostLabel,
                troopsLost,
                rewardsLabel,
                coinsAndXP,
                allChests
                );

            // Scoreboard tab. Unlike the Summary tab, it has no side padding.
            FlowLayoutPanel score_scoreboard = new FlowLayoutPanel()
            {
                Text = "Scoreboard",
                Padding = new Padding(0, 10, 0, 0),
                FlowDirection = FlowDirection.TopToBottom,
                WidthTransform = DimensionTransform.Fill
            };
            // Adds the shared ActualScoreboard into this tab and sets its ControlStyle to null
            // before refreshing it through UpdateAndShowScoreboard.
            score_scoreboard.Children.Add(BelroTo.Game.Scoreboard.ScoreboardScreen.ActualScoreboard);
            BelroTo.Game.Scoreboard.ScoreboardScreen.ActualScoreboard.ControlStyle = null;
            BelroTo.Game.Scoreboard.UpdateAndShowScoreboard();

            // Popups and the health bar are switched off while results are shown. Nothing in this
            // class switches them back on.
            BelroTo.Game.NewCapturablePointsManager.SupressPopups = true;
            BelroTo.Game.InteractableObjectClientManager.SupressPopups = true;
            BelroTo.Game.LogicHealthbar.Disable();

            // The Summary panel is added before the Scoreboard panel.
            _tabs.Children.Add(score_summary, score_scoreboard);
            Children.Add(_tabs);

            Visible = true;
        }

        /// <summary>
        /// Reapplies both settings on every frame, not once. Any change made elsewhere during a
        /// frame is therefore overridden on the next frame for as long as active is true.
        /// </summary>
        private void Update(float time)
        {
            if (active)
            {
                BelroTo.Game.NewGui.MouseEnabled = true;
                PlayerControl.EnableAttacks = false;
            }
        }
    }
}
