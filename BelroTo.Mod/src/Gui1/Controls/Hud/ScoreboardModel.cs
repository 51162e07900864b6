/*
 * Turns the SDK's teams into a scoreboard snapshot. CreateFrom walks each team, sums its players'
 * scores into the team's Points text and adds one player entry per player, highest score first.
 * Teams and each team's Players are observable collections. Each player entry raises
 * PropertyChanged only when one of its values actually changes, so a view bound to them can follow
 * later edits of the snapshot.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Gui1.Controls.Hud
{
    /// <summary>
    /// What a Scoreboard shows: the teams, each with its players. Changes to the teams or to a
    /// player's values are reported, so a bound Scoreboard redraws.
    /// </summary>
    class ScoreboardModel
    {
        public ObservableCollection<ScoreboardTeamModel> Teams { get; } = new ObservableCollection<ScoreboardTeamModel>();

        /// <summary>
        /// A snapshot of the given teams: header and summed score of each, and every player's
        /// name, kills, deaths, ping and whether it is alive or the local player.
        /// </summary>
        public static ScoreboardModel CreateFrom(IEnumerable<Team> teams)
        {
            // Each call builds a new model that keeps no link to the teams, so later score changes
            // need a new snapshot or edits of its entries.
            var model = new ScoreboardModel();
            foreach (var team in teams)
            {
                // Points is the summed score as text; a team without players gets "0".
                var teamModel = new ScoreboardTeamModel
                {
                    Name = team.ScoreboardHeader,
                    Points = team.Players.Sum(p => p.Score).ToString()
                };
                // OrderByDescending is stable, so players with equal scores keep the team's own
                // order.
                foreach (var player in team.Players.OrderByDescending(p => p.Score))
                {
                    teamModel.Players.Add(new ScoreboardPlayerModel
                    {
                        Id = player.Id,
                        Name = player.Name,
                        IsAlive = player.IsAlive(),
                        Kills = player.Kills,
                        Deaths = player.Deaths,
                        Ping = player.Ping,
                        IsPlayer = player.Player != null && player.Player == Network.MyPlayer
                    });
                }
                model.Teams.Add(teamModel);
            }
            return model;
        }
    }

    class ScoreboardTeamModel
    {
        public string Name { get; set; }
        public string Points { get; set; }
        public ObservableCollection<ScoreboardPlayerModel> Players { get; } = new ObservableCollection<ScoreboardPlayerModel>();
    }

    class ScoreboardPlayerModel : INotifyPropertyChanged
    {
        private int _id;
        private string _name;
        private bool _isAlive;
        private int _kills;
        private int _deaths;
        private int _ping;
        private bool _isPlayer;

        public int Id { get => _id; set => Set(ref _id, value); }
        public string Name { get => _name; set => Set(ref _name, value); }
        public bool IsAlive { get => _isAlive; set => Set(ref _isAlive, value); }
        public int Kills { get => _kills; set => Set(ref _kills, value); }
        public int Deaths { get => _deaths; set => Set(ref _deaths, value); }
        public int Ping { get => _ping; set => Set(ref _ping, value); }
        public bool IsPlayer { get => _isPlayer; set => Set(ref _isPlayer, value); }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value and raises PropertyChanged only when it differs, named after the
        /// calling property through CallerMemberName. Setting Kills from 3 to 3 raises nothing;
        /// setting it from 3 to 4 raises "Kills".
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
