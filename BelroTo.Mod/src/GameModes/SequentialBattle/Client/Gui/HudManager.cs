using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.GameModes.SequentialBattle.Client.Gui
{
    /// <summary>
    /// The battle HUD: the victory points of the player's team and of the enemy team at the top of
    /// the screen, and the respawn countdown in the middle while the player waits to spawn.
    /// </summary>
    internal class HudManager
    {
        private readonly SequentialBattleClient _client;
        private readonly GuiManager _gui;
        private Label _friendlyPoints;
        private Label _enemyPoints;
        private Label _respawn;
        private Label _points;
        private Label _captureBar;

        public HudManager(SequentialBattleClient client)
        {
            _client = client;
            _gui = client.Gui;
            Init();
        }

        private void Init()
        {
            _friendlyPoints = CreatePointsLabel(Color.Blue);
            _enemyPoints = CreatePointsLabel(Color.Red);
            _respawn = new Label
            {
                Size = new Size(500, 60),
                Font = Appearances.SongStd.Regular(40),
                ForeColor = Color.White,
                TextAlign = Alignment.Center,
                Visible = false
            };

            _gui.Add(Alignment.TopCenter, new Padding(0, 10, 90, 0), _friendlyPoints);
            _gui.Add(Alignment.TopCenter, new Padding(90, 10, 0, 0), _enemyPoints);
            _points = new Label
            {
                Size = new Size(260, 30),
                Font = Appearances.SongStd.Regular(22),
                ForeColor = Color.White,
                TextAlign = Alignment.Center,
                Text = ""
            };

            _gui.Add(_respawn, Alignment.Center);
            _gui.Add(Alignment.TopCenter, new Padding(0, 60, 0, 0), _points);
            _captureBar = new Label
            {
                Size = new Size(320, 30),
                Font = Appearances.SongStd.Regular(22),
                ForeColor = Color.White,
                BackColor = Color.Black.Alpha(120),
                TextAlign = Alignment.Center,
                Visible = false
            };
            _gui.Add(Alignment.TopCenter, new Padding(0, 100, 0, 0), _captureBar);
        }

        private static Label CreatePointsLabel(Color color)
        {
            return new Label
            {
                Size = new Size(80, 45),
                Font = Appearances.SongStd.Regular(36),
                ForeColor = Color.White,
                BackColor = color.Alpha(150),
                TextAlign = Alignment.Center,
                Text = "0"
            };
        }

        /// <summary>
        /// Shows the victory points of both teams; nothing is shown while spectating.
        /// </summary>
        public void UpdateData()
        {
            var playerTeam = _client.PlayerTeam;
            var enemyTeam = _client.EnemyTeam;
            bool visible = playerTeam != null && enemyTeam != null;
            _friendlyPoints.Visible = visible;
            _enemyPoints.Visible = visible;
            if (!visible)
                return;

            _friendlyPoints.Text = playerTeam.VictoryPoints.ToString();
            _enemyPoints.Text = enemyTeam.VictoryPoints.ToString();
        }

        /// <summary>
        /// Shows how many of the capturable points each team holds and how many are neutral.
        /// </summary>
        public void SetPoints(int total, int team1, int team2, int neutral)
        {
            _points.Text = $"Points: {team1} - {neutral} - {team2} (of {total})";
        }

        /// <summary>
        /// The capture bar of the point the player stands on (CapturablePointsManager).
        /// </summary>
        public void ShowBar()
        {
            _captureBar.Visible = true;
        }

        /// <summary>
        /// Progress is the capture share in percent (0..100); the counts are the players of each
        /// team inside the point.
        /// </summary>
        public void UpdateBar(int team1Count, int team2Count, int progress)
        {
            _captureBar.Text = $"Capturing {progress}%  ({team1Count} vs {team2Count})";
        }

        public void HideBar()
        {
            _captureBar.Visible = false;
        }

        public void ShowRespawn(int seconds)
        {
            _respawn.Text = seconds > 0 ? $"Respawning in {seconds}" : "Respawning...";
            _respawn.Visible = true;
        }

        public void HideRespawn()
        {
            _respawn.Visible = false;
        }

        public void HideUI()
        {
            _friendlyPoints.Visible = false;
            _enemyPoints.Visible = false;
            _respawn.Visible = false;
            _points.Visible = false;
            _captureBar.Visible = false;
        }

        public void CleanUp()
        {
            _gui.Children.Remove(_friendlyPoints);
            _gui.Children.Remove(_enemyPoints);
            _gui.Children.Remove(_respawn);
            _gui.Children.Remove(_points);
            _gui.Children.Remove(_captureBar);
        }
    }
}
