using System;

namespace BelroTo.Common.Master.Dto.Statistics.Gameround
{
    /// <summary>
    /// Per-player figures for one game round, nested in GameRoundStatisticsDto.
    /// </summary>
    public class GameRoundPlayerStatisticsDto
    {
        /// <summary>
        /// Steam id of the player these figures belong to.
        /// </summary>
        public long PlayerSteamId { get; set; }

        //How many points the player scored in this game round
        public int XpGained { get; set; }

        //How many seconds the player has  been alive when he died (We count only from the first spawn)
        public int AverageLifeTime { get; set; }

        //Last time the player spawned this game round
        public DateTime LastSpawnTime { get; set; }

        //Last time the player died this game round
        public DateTime LastDeathTime { get; set; }
    }
}
