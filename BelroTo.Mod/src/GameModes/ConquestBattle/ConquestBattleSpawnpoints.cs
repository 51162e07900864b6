using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    /// <summary>
    /// A place a team spawns at, in waves. Built like AbstractSequentialBattleSpawnpoint: players
    /// who chose it wait in PlayersToSpawn until NextWave. Its type sets the wave delay.
    /// </summary>
    internal abstract class AbstractConquestBattleSpawnpoint
    {
        public int Id { get; set; }

        public ConquestBattleTeam Team { get; set; }

        public Transform Position { get; set; }

        public ConquestBattleSpawnpointType SpawnPointType { get; set; }

        /// <summary>
        /// False while the point it belongs to is being captured.
        /// </summary>
        public bool SpawningAvailable { get; set; } = true;

        public double NextWave { get; set; }

        public List<ConquestBattlePlayerData> PlayersToSpawn = new List<ConquestBattlePlayerData>();

        protected AbstractConquestBattleSpawnpoint(Transform position)
        {
            Position = position;
        }

        /// <summary>
        /// Seconds between two waves: the type's base delay plus its players factor for every
        /// player waiting.
        /// </summary>
        public double WaveDelay
        {
            get
            {
                var type = SpawnPointType;
                return type.BaseDelay + type.PlayersFactor * PlayersToSpawn.Count;
            }
        }

        public void AddPlayer(ConquestBattlePlayerData playerData)
        {
            if (!PlayersToSpawn.Contains(playerData))
            {
                PlayersToSpawn.Add(playerData);
            }
        }

        public void RemovePlayer(ConquestBattlePlayerData playerData)
        {
            PlayersToSpawn.Remove(playerData);
        }

        public virtual string GetDescription()
        {
            return $"Spawnpoint {Id}";
        }
    }

    internal class ConquestBattleMainSpawpoint : AbstractConquestBattleSpawnpoint
    {
        public ConquestBattleMainSpawpoint(Transform position) : base(position)
        {
        }

        public override string GetDescription()
        {
            return "Main base";
        }
    }

    internal class ConquestBattleOrdinarySpawnPoint : AbstractConquestBattleSpawnpoint
    {
        public ConquestBattleOrdinarySpawnPoint(Transform position) : base(position)
        {
        }
    }

    /// <summary>
    /// The spawnpoints of the battle, added as the server announces them.
    /// </summary>
    internal class ConquestSpawnPointsController
    {
        public List<AbstractConquestBattleSpawnpoint> Spawnpoints = new List<AbstractConquestBattleSpawnpoint>();

        public AbstractConquestBattleSpawnpoint GetTeamMainSpawpoint(int teamId)
        {
            return Spawnpoints.FirstOrDefault(spawnpoint => spawnpoint is ConquestBattleMainSpawpoint && spawnpoint.Team?.Id == teamId);
        }
    }
}
