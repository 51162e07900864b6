/*
 * Summary of one game round: timestamp, duration, players left, kills and player counts for two
 * teams, a game version string, and per-player statistics.
 */
using System;
using System.Collections.Generic;

namespace BelroTo.Common.Master.Dto.Statistics.Gameround
{
    class GameRoundStatisticsDto
    {
        public DateTime Timestamp { get; set; }
        public int RoundDuration { get; set; }
        public int PlayersLeft { get; set; }
        public int Team1Kills { get; set; }
        public int Team2Kills { get; set; }
        public int Team1Players { get; set; }
        public int Team2Players { get; set; }
        public string GameVersion { get; set; }

        public virtual IList<GameRoundPlayerStatisticsDto> PlayerStatistics { get; set; }
    }
}
