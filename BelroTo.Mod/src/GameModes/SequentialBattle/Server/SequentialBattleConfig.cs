/*
 * Timing settings for the battle mode. Default is a single shared static instance, so changing its
 * properties through the setters changes it for every caller that reads Default.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.GameModes.SequentialBattle.Server
{
    class SequentialBattleConfig
    {
        public int TimeForBattleToStart { get; set; }
        public int Duration { get; set; }
        public int PreparingTime { get; set; }
        public int HoldFlagTime { get; set; }
        public int TimeToCaptureFlag { get; set; }

        public static readonly SequentialBattleConfig Default = new SequentialBattleConfig()
        {
            TimeForBattleToStart = 30,
            Duration = 1200,
            PreparingTime = 80,
            HoldFlagTime = 80,
            TimeToCaptureFlag = 10
        };
    }
}
