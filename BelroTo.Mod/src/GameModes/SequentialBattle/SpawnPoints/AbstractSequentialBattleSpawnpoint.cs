/*
 * Base class for spawnpoints: a team, an optional bound capture point, a set of spawn positions,
 * and a queue of players waiting for the next wave. Subclasses supply the position and tell newly
 * joined players about the spawnpoint. The spawn delay reads the server's controllers, so it works
 * only on the server.
 */
using System.Collections.Generic;
using BelroTo.Mod.GameModes.SequentialBattle;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.SequentialBattle.SpawnPoints
{
    internal abstract class AbstractSequentialBattleSpawnpoint
    {
        public const float TIME_PER_POINT = 3f;
        public const float MINIMUM_SPAWN_TIME_SINCE_MAP_OPEN = 3f;
        public abstract Transform Position { get; set; }

        public SequentialBattleTeam Team { get; set; }

        public int Id { get; set; }

        public SequentialBattlePoint BindedCapturablePoint { get; set; }

        public SpawnpointPositions SpawnPositions { get; set; }

        /// <summary>
        /// The queue of players waiting for the next wave at this point.
        /// </summary>
        public List<SequentialBattlePlayerData> PlayersToSpawn = new List<SequentialBattlePlayerData>();

        private double _nextWave;
        public double NextWave
        {
            get
            {
                return _nextWave;
            }

            set {
                _nextWave = value;
            }
        }

        protected AbstractSequentialBattleSpawnpoint()
        {
            
        }

        public abstract void SendToNewPlayer(Player player);

        public void AddPlayer(SequentialBattlePlayerData playerData)
        {
            // Adding a player twice has no effect, so each player is queued at most once.
            if (!PlayersToSpawn.Contains(playerData))
            {
                PlayersToSpawn.Add(playerData);
            }
        }

        /// <summary>
        /// Depends only on the player's team. Example: 2 reinforced points give 3 + 2 × 3 = 9
        /// seconds. Server must be set, so this runs only on the server.
        /// </summary>
        public float GetTimeToSpawn(SequentialBattlePlayerData playerData)
        {
            float timePerPoint = TIME_PER_POINT;
            var numberOfPoints = BelroTo.SequentialBattle.Server._controllers.GetTeamReinforcedPoints(playerData.Team.Id);
            return 3f + numberOfPoints * timePerPoint;
        }

        public void RemovePlayer(SequentialBattlePlayerData playerData)
        {
            // Removing a player who is not queued changes nothing.
            PlayersToSpawn.Remove(playerData);
        }
    }
}
