/*
 * Adds arena state to battleground player data: a died-in-arena flag and a chest streak whose
 * increases raise a quest event on a dedicated server.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    class ArenaPlayerData : BattlegroundsPlayerData
    {
        public bool DiedOnceInArena;
        private int _chestStreak;

        public int ChestStreak
        {
            get
            {
                return _chestStreak;
            }
            set
            {
                // Only increases fire the event, so ResetStreaks setting the streak to 0 never
                // does.
                if (value > _chestStreak && Game.IsDedicatedServer)
                {
                    BelroTo.QuestEvents.OnChestStreakIncremented(Player, value);
                }
                _chestStreak = value;
            }
        }

        public override void ResetStreaks()
        {
            ChestStreak = 0;
            base.ResetStreaks();
        }
    }
}
