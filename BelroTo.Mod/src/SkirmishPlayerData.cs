/*
 * Per-player skirmish data. It marks whether the player was spawned this round and keeps a death
 * baseline that SkirmishRound.TeamWin compares with Deaths. It also supplies skirmish stats, which
 * are flagged with ForceSendJoin(true) as soon as the data is constructed.
 */
using System;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Stats;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    class SkirmishPlayerData : BattlegroundsPlayerData
    {
        #region Constructors

        static Random _random = new Random();

        /// <summary>
        /// Deaths at the previous round win; TeamWin updates it for the winning team only.
        /// </summary>
        public int DeathsLastRound;

        /// <summary>
        /// Determines whether this player was spawned in this round.
        /// </summary>
        public bool SpawnedThisRound { get; set; }

        public SkirmishStatsDto Stats = new SkirmishStatsDto();

        public SkirmishPlayerData()
        {
            Stats.ForceSendJoin(true);
        }

        public SkirmishPlayerData(Player player) : base(player)
        {
            Stats.ForceSendJoin(true);
        }

        #endregion

        #region Overloads

        public override Agent SpawnAgent(Transform position)
        {
            // Set before spawning, so TryRespawnPlayer skips this player for the rest of the
            // round.
            SpawnedThisRound = true;

            return base.SpawnAgent(position);
        }

        public override AbstractBattleStatsDto GetStats()
        {
            return Stats;
        }

        #endregion
    }
}
