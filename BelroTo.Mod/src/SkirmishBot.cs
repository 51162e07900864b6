/*
 * Creates easy bots for skirmish and prepares their player data: non-custom bots get reduced
 * attributes, and skirmish player data is announced to the players events manager.
 */
using System;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    class SkirmishBot : Bot
    {
        /// <summary>
        /// Random.Next(0,2) yields 0 or 1, so each of the two weapon types is picked half the time.
        /// </summary>
        public SkirmishBot()
            : base((WeaponType)(Bot.Random.Next(0,2)==0? 5 : 4), Bot.Difficulty.Easy, typeof(BotState_Root))
        {
        }

        public override void InitPlayerData(BattlegroundsPlayerData playerData, bool bCustomBot)
        {
            if (!bCustomBot)
            {
                // Non-custom bots get 80% of their attributes, clamped to 3..34; e.g. 20 becomes
                // 16, 2 becomes 3.
                playerData.CombatStats[CombatStats.Attributes] =
                    (int)Mathf.Clamp((int)Math.Round(playerData.CombatStats[CombatStats.Attributes] * .8f), 3, 34);
            }

            // Other player data types keep the scaled attributes but are never passed to OnBotAdd.
            if (playerData is SkirmishPlayerData data)
            {
                BelroTo.Game.PlayersEventsManager.OnBotAdd(data);
            }
        }
    }
}
