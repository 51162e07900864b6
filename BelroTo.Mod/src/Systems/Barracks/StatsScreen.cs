/*
 * Shows a character's instant-battle and sequential-battle statistics as labelled rows on a
 * paper-stack panel. The constructor builds a heading label and one StatsPanel row per statistic
 * for each section, and keeps the rows in fields. Assigning DataSource subscribes UpdateStats to
 * the model's Updated event. Each time the model raises that event, UpdateStats rewrites every
 * row's text from the model's current values.
 */
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Systems.Barracks
{
    class StatsScreen : Panel   
    {
        /// <summary>
        /// Instant-battle rows are filled from the model's SkirmishStats and sequential-battle rows
        /// from SequentialBattleStats. The model's StrategicMapStats and MostRecentFirstWin are not
        /// shown.
        /// </summary>
        private readonly StatsPanel _instantBattleKillsPanel;
        private readonly StatsPanel _instantBattleAssistsPanel;
        private readonly StatsPanel _instantBattleDeathsPanel;
        private readonly StatsPanel _instantBattleRoundWonPanel;
        private readonly StatsPanel _instantBattleRoundLostPanel;
        private readonly StatsPanel _instantBattleGamesWonPanel;
        private readonly StatsPanel _instantBattleGamesLostPanel;
        private readonly StatsPanel _sequentialBattleKillsPanel;
        private readonly StatsPanel _sequentialBattleAssistsPanel;
        private readonly StatsPanel _sequentialBattleDeathsPanel;
        private readonly StatsPanel _sequentialBattleFlagActivatedPanel;
        private readonly StatsPanel _sequentialBattleGamesWonPanel;
        private readonly StatsPanel _sequentialBattleGamesLostPanel;

        private StatisticsModel _dataSource;

        public StatsScreen()
        {
            Size = new Size(480f, 550f);
            // The background skin is sliced with 40-unit borders from the paper-stack image
            // folder.
            ControlStyle = new Style {Skin = Skin.CreateSlicedSimple(40f, 40f, "/mod/ui/windows/paperstack/", true)};


            var label = new Label {Dock = DockStyle.Top, Size = new Size(600f, 30f), Text = "Instant Battles:" };
            _instantBattleKillsPanel = new StatsPanel("Kills:");
            _instantBattleAssistsPanel = new StatsPanel("Assists:");
            _instantBattleDeathsPanel = new StatsPanel("Deaths:");
            _instantBattleRoundWonPanel = new StatsPanel("Rounds won:");
            _instantBattleRoundLostPanel = new StatsPanel("Rounds lost:");
            _instantBattleGamesWonPanel = new StatsPanel("Games won:");
            _instantBattleGamesLostPanel = new StatsPanel("Games lost:");

            Children.Add(label, _instantBattleKillsPanel, _instantBattleAssistsPanel, _instantBattleDeathsPanel,
                _instantBattleRoundWonPanel, _instantBattleRoundLostPanel, _instantBattleGamesWonPanel, _instantBattleGamesLostPanel);

            // The label variable is reused for the second heading. The first label is already in
            // Children, so reassigning the variable leaves it in place.
            label = new Label { Dock = DockStyle.Top, Size = new Size(600f, 30f), Text = "Sequential Battles:" };
            _sequentialBattleKillsPanel = new StatsPanel("Kills:");
            _sequentialBattleAssistsPanel = new StatsPanel("Assists:");
            _sequentialBattleDeathsPanel = new StatsPanel("Deaths:");
            _sequentialBattleFlagActivatedPanel = new StatsPanel("Flag activations:");
            _sequentialBattleGamesWonPanel = new StatsPanel("Games won:");
            _sequentialBattleGamesLostPanel = new StatsPanel("Games lost:");

            Children.Add(label,_sequentialBattleKillsPanel, _sequentialBattleAssistsPanel, _sequentialBattleDeathsPanel,
                _sequentialBattleFlagActivatedPanel, _sequentialBattleGamesWonPanel, _sequentialBattleGamesLostPanel);

            Game.Message("Create stats screen");
        }

        public StatisticsModel DataSource
        {
            get { return _dataSource; }
            // Moves the subscription from the old model to the new one, so an earlier model can no
            // longer overwrite this screen. Rows are not filled on assignment and keep their empty
            // text until the new model raises Updated.
            set
            {
                if (_dataSource != null)
                    _dataSource.Updated -= UpdateStats;
                _dataSource = value;
                _dataSource.Updated += UpdateStats;
            }
        }

        /// <summary>
        /// Each value goes through the null-conditional operator: when a stats object is null, the
        /// whole expression is null and the row shows "-". For example, SkirmishStats with Kills 12
        /// shows "12", and a missing SkirmishStats shows "-" on all seven instant-battle rows.
        /// </summary>
        private void UpdateStats()
        {
            _instantBattleKillsPanel.SetValue(_dataSource.SkirmishStats?.Kills.ToString() ?? "-");
            _instantBattleAssistsPanel.SetValue(_dataSource.SkirmishStats?.Assists.ToString() ?? "-");
            _instantBattleDeathsPanel.SetValue(_dataSource.SkirmishStats?.Deaths.ToString() ?? "-");
            _instantBattleRoundWonPanel.SetValue(_dataSource.SkirmishStats?.RoundWins.ToString() ?? "-");
            _instantBattleRoundLostPanel.SetValue(_dataSource.SkirmishStats?.RoundLoses.ToString() ?? "-");
            _instantBattleGamesWonPanel.SetValue(_dataSource.SkirmishStats?.Wins.ToString() ?? "-");
            _instantBattleGamesLostPanel.SetValue(_dataSource.SkirmishStats?.Loses.ToString() ?? "-");

            _sequentialBattleKillsPanel.SetValue(_dataSource.SequentialBattleStats?.Kills.ToString() ?? "-");
            _sequentialBattleAssistsPanel.SetValue(_dataSource.SequentialBattleStats?.Assists.ToString() ?? "-");
            _sequentialBattleDeathsPanel.SetValue(_dataSource.SequentialBattleStats?.Deaths.ToString() ?? "-");
            _sequentialBattleFlagActivatedPanel.SetValue(_dataSource.SequentialBattleStats?.ActivatingFlag.ToString() ?? "-");
            _sequentialBattleGamesWonPanel.SetValue(_dataSource.SequentialBattleStats?.Wins.ToString() ?? "-");
            _sequentialBattleGamesLostPanel.SetValue(_dataSource.SequentialBattleStats?.Loses.ToString() ?? "-");
        }

        /// <summary>
        /// One row holds a 300-wide description label followed by a 200-wide value label, both
        /// docked left. Only the value label's text changes after construction.
        /// </summary>
        private class StatsPanel : Panel
        {
            private Label _valuePanel;
            public StatsPanel(string description)
            {
                Size = new Size(600f, 30f);
                Dock = DockStyle.Top;

                var label = new Label {Text = description, Dock = DockStyle.Left, Size = new Size(300f, 30f) };
                _valuePanel = new Label { Size = new Size(200f, 30f), Dock = DockStyle.Left };

                Children.Add(label, _valuePanel);
            }

            public void SetValue(string value)
            {
                _valuePanel.Text = value;
            }
        }
    }
}
