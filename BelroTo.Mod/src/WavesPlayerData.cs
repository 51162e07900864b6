/*
 * Extends battlegrounds player data with the previous wave's score, the wave joined and a wave
 * streak whose rises trigger a quest event on the dedicated server.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using static BelroTo.Mod.BelroTo;

namespace BelroTo.Mod
{
    class WavesPlayerData : BattlegroundsPlayerData
    {
        public int PreviousWaveScore = 0;
        public int WaveJoined = 0;

        private int _waveStreak = 0;
        public int WaveStreak
        {
            get { return _waveStreak; }
            // The event fires before the new value is stored and only when the streak rises, so
            // the reset to 0 in ResetStreaks raises nothing.
            set
            {
                if (value > _waveStreak && Sdk.Internals.Game.IsDedicatedServer)
                {
                    QuestEvents?.OnWaveStreakIncremented(Player, value);
                }
                _waveStreak = value;
            }
        }

        public override void ResetStreaks()
        {
            WaveStreak = 0;
            base.ResetStreaks();
        }
    }
}
