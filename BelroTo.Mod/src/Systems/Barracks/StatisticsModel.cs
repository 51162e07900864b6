/*
 * Keeps the latest statistics of one barracks character for each game mode, and notifies listeners
 * when they are replaced.
 */
using System;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Common.Battlegrounds.Stats;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Systems.Barracks
{
    class StatisticsModel
    {
        public SkirmishStatsDto SkirmishStats;
        public SequentialBattleStatsDto SequentialBattleStats;
        public StrategicMapStatsDto StrategicMapStats;
        public DateTime MostRecentFirstWin;

        public event VoidEventHandler Updated;

        /// <summary>
        /// Copies all four values from the character data first and then raises Updated once, so
        /// handlers read a complete set. With no subscribers, the null-conditional call does
        /// nothing.
        /// </summary>
        public void UpdateWithCharacterDto(BarrackCharacterDto dto)
        {
            SkirmishStats = dto.SkirmishStats;
            SequentialBattleStats = dto.SequentialBattleStats;
            StrategicMapStats = dto.StrategicMapStats;
            MostRecentFirstWin = dto.MostRecentFirstWin;
            Updated?.Invoke();
        }
    }
}
