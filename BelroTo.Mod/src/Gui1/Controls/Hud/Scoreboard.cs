/*
 * Setting DataSource moves the event handlers from the old model to the new one and rebuilds. Any
 * change to the team list, to a team's player list or to a player's properties triggers Rebuild,
 * which discards every column and row in Inner and creates them again from the model. Inner holds
 * the columns and ActualScoreboard returns the same panel. Scroll changes only Inner's vertical
 * scrolling.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Gui1.Controls.Hud
{
    /// <summary>
    /// Scoreboard window: one column per team, with the team header and points on top and a row
    /// per player (name, kills, deaths, ping). Dead players are drawn red and the local player
    /// highlighted. It redraws whenever its ScoreboardModel changes.
    /// </summary>
    class Scoreboard : Control
    {
        private const float WIDTH = 1000f;
        private const float HEIGHT = 700f;
        private const float ROW_HEIGHT = 28f;
        /// <summary>
        /// One wheel step moves the scrolling by a tenth of its 0..1 range.
        /// </summary>
        private const float SCROLL_STEP = 0.1f;

        private static readonly Color AliveColor = new Color(216, 218, 203);
        private static readonly Color DeadColor = new Color(137, 52, 52);
        private static readonly Color PlayerColor = new Color(255, 215, 0);

        private ScoreboardModel _dataSource;

        /// <summary>
        /// The panel that holds the team columns; its background can be changed by owners.
        /// </summary>
        public Panel Inner { get; }

        /// <summary>
        /// The scoreboard content, for owners that show it inside their own panel.
        /// </summary>
        public Panel ActualScoreboard => Inner;

        public Scoreboard()
        {
            Size = new Size(WIDTH, HEIGHT);
            Anchor = AnchorStyle.Center;

            Inner = new Panel
            {
                ControlStyle = Appearances.WindowThinBorderWithBar,
                BackColor = Color.Black.Alpha(160),
                Dock = DockStyle.Fill
            };
            Children.Add(Inner);
        }

        public ScoreboardModel DataSource
        {
            get => _dataSource;
            set
            {
                // Assigning the same model again would otherwise attach a second set of handlers
                // and rebuild for nothing.
                if (_dataSource == value)
                    return;
                // The old model's handlers go first, so its later changes no longer rebuild this
                // board.
                Unsubscribe(_dataSource);
                _dataSource = value;
                Subscribe(_dataSource);
                Rebuild();
            }
        }

        /// <summary>
        /// Scrolls the player rows by mouse-wheel steps; positive values scroll up.
        /// </summary>
        public void Scroll(int delta)
        {
            // E.g. from 0.5, delta 1 gives 0.4 and delta -3 gives 0.8; results below 0 or above 1
            // are clamped.
            Inner.VerticalScrolling = Mathf.Clamp(Inner.VerticalScrolling - delta * SCROLL_STEP, 0f, 1f);
        }

        /// <summary>
        /// A null model attaches nothing; teams and players added later are picked up by
        /// ModelChanged.
        /// </summary>
        private void Subscribe(ScoreboardModel model)
        {
            if (model == null)
                return;
            model.Teams.CollectionChanged += ModelChanged;
            foreach (var team in model.Teams)
            {
                team.Players.CollectionChanged += ModelChanged;
                foreach (var player in team.Players)
                    player.PropertyChanged += PlayerChanged;
            }
        }

        private void Unsubscribe(ScoreboardModel model)
        {
            if (model == null)
                return;
            model.Teams.CollectionChanged -= ModelChanged;
            foreach (var team in model.Teams)
            {
                team.Players.CollectionChanged -= ModelChanged;
                foreach (var player in team.Players)
                    player.PropertyChanged -= PlayerChanged;
            }
        }

        /// <summary>
        /// Removing first keeps already subscribed teams and players from getting a second handler,
        /// which would rebuild twice per change.
        /// </summary>
        private void ModelChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // New teams and players need their own handlers, so everything is subscribed again.
            Unsubscribe(_dataSource);
            Subscribe(_dataSource);
            Rebuild();
        }

        private void PlayerChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property of any player, even ping alone, rebuilds the whole board.
            Rebuild();
        }

        private void Rebuild()
        {
            // Cleared before the null check, so a null or empty model leaves the board empty.
            Inner.Children.Clear();
            if (_dataSource == null || _dataSource.Teams.Count == 0)
                return;

            // Width is shared evenly: two teams give (1000 - 40) / 2 = 480 each.
            float columnWidth = (WIDTH - 40f) / _dataSource.Teams.Count;
            foreach (var team in _dataSource.Teams)
            {
                var column = new Panel { Size = new Size(columnWidth, HEIGHT - 40f), Dock = DockStyle.Left };
                column.Children.Add(new Label
                {
                    Text = team.Name + "   " + team.Points,
                    ForeColor = Color.White,
                    Font = Appearances.SongStd.Regular(24f),
                    Size = new Size(columnWidth, 36f),
                    Dock = DockStyle.Top
                });

                foreach (var player in team.Players)
                {
                    // The local player's colour takes precedence over alive or dead.
                    var color = player.IsPlayer ? PlayerColor : player.IsAlive ? AliveColor : DeadColor;
                    var row = new Panel { Size = new Size(columnWidth, ROW_HEIGHT), Dock = DockStyle.Top };
                    row.Children.Add(CreateCell(player.Ping.ToString(), color, 60f, DockStyle.Right));
                    row.Children.Add(CreateCell(player.Deaths.ToString(), color, 60f, DockStyle.Right));
                    row.Children.Add(CreateCell(player.Kills.ToString(), color, 60f, DockStyle.Right));
                    // The name cell fills whatever the three 60 wide number cells leave.
                    row.Children.Add(CreateCell(player.Name, color, 100f, DockStyle.Fill));
                    column.Children.Add(row);
                }

                Inner.Children.Add(column);
            }
        }

        private static Label CreateCell(string text, Color color, float width, DockStyle dock)
        {
            return new Label
            {
                Text = text,
                ForeColor = color,
                Font = Appearances.CambriaFontType.Regular(20f),
                TextSizing = TextSizing.Ellipsis,
                Size = new Size(width, ROW_HEIGHT),
                Dock = dock
            };
        }
    }
}
