/*
 * Holds fixed XP amounts for combat events, instant and sequential battle results, and arena
 * kills.
 */
namespace BelroTo.Mod.Battlegrounds.Logic.Battlegrounds
{
    internal static class XpConstants
    {
        /// <summary>
        /// Per-event combat XP; a kill and an assist both give 20.
        /// </summary>
        public const int KillXpReward = 20;
        public const int HeadshotXpReward = 15;
        public const int AssistXpReward = 20;
        public const int VicinityXpReward = 10;

        /// <summary>
        /// Instant-battle results: a won battle gives 150, three times a lost one at 50, and a won
        /// round gives twice a lost one.
        /// </summary>
        public const int InstantBattleRoundWinReward = 50;
        public const int InstantBattleRoundLostReward = 25;
        public const int InstantBattleLostReward = 50;
        public const int InstantBattleWinReward = 150;
        public const int DailyWinBonus = 300;
        public const int ShutdownBonus = 5;
        public const int AssistKillStreakBonus = 2;
        public const int KillstreakBonus = 5;

        /// <summary>
        /// Sequential-battle amounts: a lost round still gives 200, twice a draw at 100.
        /// </summary>
        public const int SequentialBattleRoundWinReward = 300;
        public const int SequentialBattleRoundPlayedReward = 150;
        public const int SequentialBattleFlagActivatedReward = 40;
        public const int SequentialBattleFlagCapturedReward = 40;
        public const int SequentialBattleFirstStageWon = 300;
        public const int SequentialBattleRoundDraw = 100;
        public const int SequentialBattleRoundLost = 200;

        public const int ArenaKill = 15;
        public const int ArenaKillBot = 8;
    }
}
