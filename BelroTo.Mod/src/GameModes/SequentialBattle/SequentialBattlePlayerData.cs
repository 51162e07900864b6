/*
 * Holds per-player state for the sequential battle. It stores the stats object sent to clients,
 * the spawnpoint the player chose, a map UI timestamp and reinforcement points. It also rewards
 * time spent fighting over objectives in batches.
 */
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Logic.Battlegrounds;
using BelroTo.Mod.GameModes.SequentialBattle.SpawnPoints;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.SequentialBattle
{
    internal class SequentialBattlePlayerData : BattlegroundsPlayerData
    {
        public SequentialBattleStatsDto Stats;
        public double MapUIShownStartTime;
        private int _objectivesFoughtOver;
        
        /// <summary>
        /// Starts at 1 for each new player.
        /// </summary>
        public int ReinforcementPoints { get; set; } = 1;

        public SequentialBattlePlayerData(Player player) : base(player)
        {
            Stats = new SequentialBattleStatsDto();
            // Both constructors create the stats with ForceSendJoin(true), so a new player's stats
            // begin with that flag set.
            Stats.ForceSendJoin(true);
        }

        public SequentialBattlePlayerData()
        {
            Stats = new SequentialBattleStatsDto();
            Stats.ForceSendJoin(true);
        }

        public virtual AbstractSequentialBattleSpawnpoint SelectedSpawnpoint { get; set; }

        public void ObjectiveFoughtOver()
        {
            // Every fifth call earns 1 CP and resets the counter: calls 1 to 4 give nothing, and
            // call 5 pays out.
            _objectivesFoughtOver++;

            if (_objectivesFoughtOver >= 5)
            {
                EarnCp(1, CpRewards.ConquestObjectives);
                _objectivesFoughtOver = 0;
            }
        }

        public override AbstractBattleStatsDto GetStats()
        {
            return Stats;
        }
    }
}
