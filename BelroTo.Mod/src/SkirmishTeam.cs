/*
 * Skirmish team. It collects its spawn points from world props named after its id, keeps a win
 * count that on clients is passed to the client side, and pairs itself with the other team.
 * Initialize must be called after both teams exist, because it turns each spawn point toward a
 * spawn point of the opposite team.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    class SkirmishTeam : Team
    {
        private int _winCount;
        private List<Transform> _spawnPoints = new List<Transform>();

        public SkirmishTeam(int id, string name, bool active = true) : base(id, name, active)
        {
            FindAppropriateSpawnPoint();
        }

        void FindAppropriateSpawnPoint()
        {
            // Team id 1 matches props named spawn_point_team1; only their positions are kept.
            _spawnPoints.AddRange(
                World.Props
                     .Where(prop => prop.Name().Equals("spawn_point_team" + Id))
                     .Select(prop => prop.Position)
            );

            if (_spawnPoints.Count > 0)
            {
                if (Id == BelroTo.Skirmish.TEAM_A_ID)
                {
                    // The first spawn point is published to ScheduledMode. GroundingTransform is
                    // overwritten by every team constructed with spawn points, so the last one
                    // keeps it.
                    BelroTo.ScheduledMode.Team1SpawnPosition = _spawnPoints[0].Translation;
                }
                else if (Id == BelroTo.Skirmish.TEAM_B_ID)
                {
                    BelroTo.ScheduledMode.Team2SpawnPosition = _spawnPoints[0].Translation;
                }

                BelroTo.ScheduledMode.GroundingTransform = _spawnPoints[0];
            }
        }

        public void Initialize()
        {
            // Ensure spawnpoint is facing the opposite team
            for (var i = 0; i < _spawnPoints.Count; i++)
                _spawnPoints[i] = _spawnPoints[i].LookAt(OppositeTeam.SpawnPoint.Translation);
        }

        public List<Transform> SpawnPoints => _spawnPoints;
        public Transform SpawnPoint => Helper.GetRandom(SpawnPoints);

        public int WinCount
        {
            get { return _winCount; }
            set
            {
                // Setting the same value does nothing, so the client is updated only on a real
                // change.
                if (_winCount == value)
                    return;

                _winCount = value;

                if (Network.IsClient)
                    BelroTo.Skirmish.Client.SetTeamWinCount(Id, _winCount);
            }
        }

        public SkirmishTeam OppositeTeam
        {
            get
            {
                // Any id other than team A's maps to team A.
                return Id == BelroTo.Skirmish.TEAM_A_ID ? BelroTo.Skirmish.GetTeam(BelroTo.Skirmish.TEAM_B_ID) : BelroTo.Skirmish.GetTeam(BelroTo.Skirmish.TEAM_A_ID);
            }
        }

        public override string ScoreboardHeader => Name + ": " + WinCount;
    }
}
