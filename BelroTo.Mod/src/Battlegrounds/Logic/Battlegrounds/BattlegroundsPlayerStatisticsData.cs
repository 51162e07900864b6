/*
 * Holds one player's per-round statistics, keyed by Steam id, and turns them into a
 * GameRoundPlayerStatisticsDto. ClearStats resets the timing, life and XP values while keeping the
 * player and id, so one instance can be reused across rounds. Map sends only the average lifetime,
 * not the raw LifeDuration list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common.Master.Dto.Statistics.Gameround;

namespace BelroTo.Mod.Battlegrounds.Logic.Battlegrounds
{
    public class BattlegroundsPlayerStatisticsData
    {
        public PlayerData Data
        {
            get;
            set;
        }
        public long PlayerSteamId
        {
            get;
            set;
        }
        public DateTime LastSpawnTime
        {
            get;
            set;
        }
        public DateTime LastDeathTime
        {
            get;
            set;
        }

        /// <summary>
        /// One entry per recorded life, in whole units. AverageLifeTime reads this list.
        /// </summary>
        public List<int> LifeDuration
        {
            get;
            set;
        } = new List<int>();

        /// <summary>
        /// An empty list gives 0 instead of calling Average on no elements. The cast truncates:
        /// lives of 10 and 15 average 12.5, which becomes 12.
        /// </summary>
        public int AverageLifeTime => LifeDuration.Count <= 0 ? 0 : (int) LifeDuration.Average();

        public int XpGained
        {
            get;
            set;
        }

        public BattlegroundsPlayerStatisticsData(PlayerData data, long playerSteamId)
        {
            this.Data = data;
            this.PlayerSteamId = playerSteamId;
        }


        /// <summary>
        /// Data and PlayerSteamId are kept. MinValue marks a time that has not been set.
        /// </summary>
        public void ClearStats()
        {
            LastSpawnTime = DateTime.MinValue;
            LastDeathTime = DateTime.MinValue;
            LifeDuration.Clear();
            XpGained = 0;
        }

        /// <summary>
        /// Copies the id, both times, the derived average and XP. Data and the raw durations are
        /// not sent.
        /// </summary>
        public GameRoundPlayerStatisticsDto Map()
        {
            return new GameRoundPlayerStatisticsDto
            {
                PlayerSteamId = this.PlayerSteamId,
                LastDeathTime = this.LastDeathTime,
                LastSpawnTime = this.LastSpawnTime,
                AverageLifeTime = this.AverageLifeTime,
                XpGained = this.XpGained
            };
        }
    }
}
