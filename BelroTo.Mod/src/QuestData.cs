/*
 * Holds the quest display text and turns quest constants into what the player sees. Static tables
 * map difficulty indices, quest types and objective kinds to labels and descriptions. The
 * objective and target methods pass straight through to QuestConstants. QuestIsComplete compares a
 * quest's recorded progress with those targets. GetQuestRewards works out which reward table a
 * quest type belongs to (onboarding chain, wave event chain, or otherwise daily) and formats its
 * XP and chest counts as text lines. Besides the static tables no state is kept, so calls need no
 * particular order.
 */
using System.Collections.Generic;
using BelroTo.Common.Common;
using BelroTo.Common.Battlegrounds.Dto;

namespace BelroTo.Mod
{
    /// <summary>
    /// All members are static, so an instance carries nothing of its own.
    /// </summary>
    public class QuestData
    {
        /// <summary>
        /// Five labels from easiest to hardest, indexed from 0; any index outside 0 to 4 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static string[] DifficultyNames = { "[Very Easy]", "[Easy]", "[Normal]", "[Hard]", "[Very Hard]" };

        /// <summary>
        /// Display title per quest type. Only the types listed here have an entry, so reading an
        /// unlisted type through the indexer throws KeyNotFoundException. A repeated key in this
        /// initializer would make the class fail when it is first initialized, because collection
        /// initializers call Add.
        /// </summary>
        public static Dictionary<QuestType, string> QuestNames = new Dictionary<QuestType, string>
        {
            { QuestType.KillBots, "Blitz the Bots" },
            { QuestType.OneHandedMaster, "One Handed Master" },
            { QuestType.TwoHandedMaster, "Two Handed Master" },
            { QuestType.ShieldMaster, "Shield Master" },
            { QuestType.PolearmMaster, "Polearm Master" },
            { QuestType.BowMaster, "Bow Master" },
            { QuestType.CrossbowMaster, "Crossbow Master" },
            { QuestType.ArenaArtesan, "Arena Artesan" },
            { QuestType.HoldYourGroundHero, "Hold Your Ground Hero" },
            { QuestType.Skirmisher, "Skirmisher" },
            { QuestType.Conqueror, "Conqueror" },
            { QuestType.BattleDuel, "It's Time to Duel" },
            { QuestType.BattleArena, "Welcome to the Arena" },
            { QuestType.BattleHYG, "Holdeth Thine Ground" },
            { QuestType.BattleTwoHand, "Taste My Steel" },
            { QuestType.DailySkirmish, "Reporting For Duty" },
            { QuestType.DailyBow, "Eagle Eyed" },
            { QuestType.DailyShield, "Shields Up!" },
            { QuestType.WaveEvent0, "A Summer's Day" },
            { QuestType.WaveEvent1, "The Order Came" },
            { QuestType.WaveEvent2, "Death and Blood" },
            { QuestType.WaveEvent3, "They Shall Die by Our Hands" }
        };

        /// <summary>
        /// Flavour text per quest type, keyed the same way as QuestNames. The four wave event types
        /// share one identical text, so only their titles tell them apart.
        /// </summary>
        public static Dictionary<QuestType, string> QuestDescriptions = new Dictionary<QuestType, string>
        {
            { QuestType.KillBots, "Destroy as many bots as you can, they're really running wild atm." },
            { QuestType.OneHandedMaster, "It's quite short, but you can use it effectively with training." },
            { QuestType.TwoHandedMaster, "Hold it with two hands and you'll be chopping heads in no time." },
            { QuestType.ShieldMaster, "Shield wall! Take cover! Grab that piece of wood and hold it high to survive on the battlefield." },
            { QuestType.PolearmMaster, "This one's for when you want to be far enough from your enemy not to get blood spilled on your shoes." },
            { QuestType.BowMaster, "You might not be called Lars, but you can still be good at archery with some practice." },
            { QuestType.CrossbowMaster, "Reloading that thing will take time, but it will hit so hard you won't wish for that fancy Chinese powder." },
            { QuestType.ArenaArtesan, "Fight like there's a key to her belt in that chest, Robin." },
            { QuestType.HoldYourGroundHero, "They think they can just come into your castle without knocking? Prove them wrong!" },
            { QuestType.Skirmisher, "Kill as many as you can or run away and hold a flag. The choice is yours." },
            { QuestType.Conqueror, "Seize means of spawning by capturing territories marked by flags." },
            { QuestType.BattleDuel, "Find an [Easy] bot in the lobby and show him who's a better fighter!" },
            { QuestType.BattleArena, "Arena is a free-for-all mode with an entrance near duel bots in the lobby. Kill them all!" },
            { QuestType.BattleHYG, "Hold Your Ground is a co-op wave mode that can be accessed from the lobby. Check it out!" },
            { QuestType.BattleTwoHand, "Two-handed weapons have their advantages and disadvantages. Go to the gear screen to equip one." },
            { QuestType.DailySkirmish, "Battles can be scheduled and joined from the Battles list in barracks. You can access it at all times." },
            { QuestType.DailyBow, "Ranged weapons are great when you want to keep a distance between you and your enemy. Go to the gear screen to equip." },
            { QuestType.DailyShield, "Shields provide an additional protection, and spears have good reach. Great combo for fighting! Go to the gear screen to equip." },
            { QuestType.WaveEvent0, "They're back and stronger than ever! Enter Hold Your Ground from the Lobby and defeat the most powerful army of foes yet." },
            { QuestType.WaveEvent1, "They're back and stronger than ever! Enter Hold Your Ground from the Lobby and defeat the most powerful army of foes yet." },
            { QuestType.WaveEvent2, "They're back and stronger than ever! Enter Hold Your Ground from the Lobby and defeat the most powerful army of foes yet." },
            { QuestType.WaveEvent3, "They're back and stronger than ever! Enter Hold Your Ground from the Lobby and defeat the most powerful army of foes yet." }
        };

        /// <summary>
        /// One line of text per objective kind, phrased as the quantity being counted, for example
        /// "Skirmish matches won.". A kind not listed here has no text, and an indexer lookup for
        /// it throws. In the shout entry the char literal '"' is concatenated into the string as a
        /// plain quote character.
        /// </summary>
        public static Dictionary<QuestObjective, string> ObjectiveDescriptions = new Dictionary<QuestObjective, string>
        {
            { QuestObjective.ArenaBotsDueled, "Arena bots killed." },
            { QuestObjective.ArenaPlayersDueled, "Arena players killed."},
            { QuestObjective.ArenaChestsLooted, "Arena chests looted." },
            { QuestObjective.ArenaChestLootedNoDeaths, "Arena chests looted without dying." },
            { QuestObjective.ArenaChestLootedLowHealth, "Arena chests looted with 15% or lower health." },
            { QuestObjective.HYGBotsDueled, "Hold Your Ground bots killed." },
            { QuestObjective.HYGWavesWon, "Waves defeated (from Wave 1)." },
            { QuestObjective.HYGWavesWonNoDeath, "Waves defeated without dying." },
            { QuestObjective.HYGMVPs, "MVP awards." },
            { QuestObjective.HYGPeasant, "Peasant kills in Hold Your Ground." },
            { QuestObjective.HYGKnight, "Knight kills in Hold Your Ground." },
            { QuestObjective.HYGWarrior, "Warrior kills in Hold Your Ground." },
            { QuestObjective.HYGScout, "Scout kills in Hold Your Ground." },
            { QuestObjective.HYGAssassin, "Assassin kills in Hold Your Ground." },
            { QuestObjective.HYGGuard, "Guard kills in Hold Your Ground." },
            { QuestObjective.HYGCharger, "Charger kills in Hold Your Ground." },
            { QuestObjective.HYGBoss, "Boss kills in Hold% Your Ground." },
            { QuestObjective.BotsDueled, "Bots dueled." },
            { QuestObjective.SkirmishNumMatchesPlayed, "Skirmish matches played." },
            { QuestObjective.SkirmishNumMatchesWon, "Skirmish matches won." },
            { QuestObjective.SkirmishKills, "Kills/Assists in skirmish." },
            { QuestObjective.SkirmishSoloKills, "Kills in skirmish." },
            { QuestObjective.SkirmishKillstreak, "Killstreak in skirmish." },
            { QuestObjective.SkirmishFlags, "Flags captured in skirmish." },
            { QuestObjective.SkirmishRound, "Rounds survived in skirmish." },
            { QuestObjective.SkirmishSurvive, "Games survived in skirmish."},
            { QuestObjective.ConquestNumMatchesPlayed, "Conquest matches played." },
            { QuestObjective.ConquestNumMatchesWon, "Conquest matches won." },
            { QuestObjective.ConquestKills, "Kills/Assists in conquest." },
            { QuestObjective.ConquestFlags, "Flags captured in conquest." },
            { QuestObjective.ConquestSoloKills, "Kills in conquest." },
            { QuestObjective.ConquestScore, "Highest scorer in a conquest win." },
            { QuestObjective.ViewBattleList, "View the battle list." },
            { QuestObjective.BattleShield, "Kills with a shield equipped."  },
            { QuestObjective.BattleBow, "Kills with a bow." },
            { QuestObjective.BattleTwoHand, "Kills with a two-handed weapon." },
            { QuestObjective.PlayerKillTwoHand, "Player Kills with a two-handed weapon." },
            { QuestObjective.PlayerKillOneHand, "Player Kills with a one-handed weapon."},
            { QuestObjective.PlayerKillPolearm, "Player Kills with a polearm."},
            { QuestObjective.PlayerKillShield, "Player Kills with a shield equipped."},
            { QuestObjective.PlayerKillCrossbow, "Player Kills with a crossbow."},
            { QuestObjective.PlayerKillBow, "Player Kills with a bow." },
            { QuestObjective.BattleTwoHandAssists, "Kills/Assists with a two-handed weapon." },
            { QuestObjective.BattleOneHandAssists, "Kills/Assists with a one-handed weapon." },
            { QuestObjective.BattlePolearmAssists, "Kills/Assists with a polearm."},
            { QuestObjective.BattleShieldAssists, "Kills/Assists with a shield equipped." },
            { QuestObjective.BattleCrossbowAssists, "Kills/Assists with a crossbow." },
            { QuestObjective.BattleBowAssists, "Kills/Assists with a bow."},
            { QuestObjective.BattleDamageTwoHand, "Damage with a two-handed weapon." },
            { QuestObjective.BattleDamageOneHand, "Damage with a one-handed weapon." },
            { QuestObjective.BattleDamagePolearm, "Damage with a polearm."  },
            { QuestObjective.BattleDamageShield, "Damage with a shield equipped."  },
            { QuestObjective.BattleDamageCrossbow, "Damage with a crossbow." },
            { QuestObjective.BattleDamageBow, "Damage with a bow." },
            { QuestObjective.BattleBlockedTwoHand, "Blocks with a two-handed weapon." },
            { QuestObjective.BattleBlockedOneHand, "Blocks with a one-handed weapon." },
            { QuestObjective.BattleBlockedPolearm, "Blocks with a polearm." },
            { QuestObjective.BattleBlockedShield, "Blocks with a shield equipped." },
            { QuestObjective.BattleHeadshotsCrossbow, "Headshots with a crossbow."},
            { QuestObjective.BattleHeadshotsBow, "Headshots with a bow." },
            { QuestObjective.BattleOverheadsTwoHand, "Kills with two-handed overhead strikes." },
            { QuestObjective.BattleStabsTwoHand, "Kills with two-handed stabs." },
            { QuestObjective.BattleParriesOneHand, "One-handed parries executed." },
            { QuestObjective.BattleHeadHostsPolearm, "Head hits with polearm." },
            { QuestObjective.BattleShieldBashes, "Shield bashes." },
            { QuestObjective.BattleShieldBlockDamage, "Damage blocked by shields." },
            { QuestObjective.BattleShieldBlockArrows, "Arrows blocked by shields." },
            { QuestObjective.BattleTwoHandWithBow, "Kills with one-handed whilst bow is equipped." },
            { QuestObjective.BattleDamageWithBow, "Damage with bow without dying." },
            { QuestObjective.BattleTwoHandWithCrossbow, "Kills with one-handed whilst crossbow is equipped."},
            { QuestObjective.BattleDamageWithCrossbow, "Damage with crossbow without dying." },
            { QuestObjective.BattleStabsPolearm, "Kills with polearm stabs."},
            { QuestObjective.BattleStabsOneHand,  "Kills with one-handed stabs."},
            { QuestObjective.BattlesKillstreakHighEncumbrance, "Killstreak with 35 or higher encumberance." },
            { QuestObjective.BattleKillsWhilstSprintKill, "Kills whilst sprinting." },
            { QuestObjective.BattleKillsOverheadHeavy, "Overhead kills using a 1.8kg or greater melee weapon."},
            { QuestObjective.BattleKillShout, "Kills within a minute of shouting" + '"' + "For glory and honour!" + '"' + "." },
            { QuestObjective.BattleKillBowLeg, "Kills with bow leg shots." },
            { QuestObjective.BattleFlagsWithCrossbow, "Flag captures with crossbow equipped." }

        };

        /// <summary>
        /// Passes straight through to QuestConstants, so the returned list and the handling of an
        /// unknown type or difficulty both come from there.
        /// </summary>
        public static List<QuestObjective> GetObjectives(QuestType type, int difficulty)
        {
            return QuestConstants.GetObjectives(type, difficulty);
        }

        /// <summary>
        /// Returns one target value per objective, and QuestIsComplete treats entry i as the target
        /// for progress entry i.
        /// </summary>
        public static List<int> GetMaxProgress(QuestType type, int difficulty)
        {
            return QuestConstants.GetMaxProgress(type, difficulty);
        }

        /// <summary>
        /// A quest counts as complete only when every progress entry has reached or passed the
        /// target at the same index.
        /// </summary>
        public static bool QuestIsComplete(QuestDto quest)
        {
            // Starts as true, so a quest whose progress array is empty counts as complete.
            bool complete = true;

            // Targets come from the quest's type and difficulty, not from the quest itself. The
            // list must have at least as many entries as ObjectiveProgress, or indexing it throws
            // ArgumentOutOfRangeException.
            var maxProgress = GetMaxProgress(quest.QuestType, quest.Difficulty);

            // All entries are checked without stopping early, which gives the same result as
            // breaking on the first shortfall. Example: progress {5, 3} against targets {5, 4}
            // gives false because 3 < 4, while {6, 4} gives true since going past a target still
            // counts.
            for (int i = 0; i < quest.ObjectiveProgress.Length; i++)
            {
                if (quest.ObjectiveProgress[i] < maxProgress[i])
                {
                    complete = false;
                }
            }

            return complete;
        }

        /// <summary>
        /// The quest type decides which table is read. Onboarding and wave event quests are looked
        /// up by their position in their chain lists, and any other type by Difficulty in the daily
        /// tables.
        /// </summary>
        public static List<string> GetQuestRewards(QuestType type, int Difficulty)
        {
            // Only non-zero amounts are added, so a reward with nothing in it yields an empty
            // list.
            List<string> rewards = new List<string>();

            // -1 means the type was not found in the onboarding chain.
            int type_index = -1;

            // There is no break, so if a type appeared more than once in the chain, its last
            // position would be the one used.
            for (int i = 0; i < QuestConstants.OnBoarding.OnboardingQuests.Count; i++)
            {
                if (QuestConstants.OnBoarding.OnboardingQuests[i] == type)
                {
                    type_index = i;
                }
            }

            // -1 means the type was not found in the wave event chain.
            int wave_type_index = -1;

            // This scan runs even when the onboarding scan already matched; the branch order below
            // settles which index wins.
            for (int i = 0; i < QuestConstants.WavesEventChain.WaveEventQuests.Count; i++)
            {
                if (QuestConstants.WavesEventChain.WaveEventQuests[i] == type)
                {
                    wave_type_index = i;
                }
            }

            // A type in neither chain falls through to the daily tables. Difficulty must then be a
            // valid index into both DailyQuestXP and DailyQuestChests.
            if (type_index < 0 && wave_type_index < 0) // Non-Onboarding quest
            {
                int xp = QuestConstants.Daily.DailyQuestXP[Difficulty];
                // Chest counts come as a three-part tuple: Item1 common, Item2 uncommon, Item3
                // rare.
                int common_chest_wood = QuestConstants.Daily.DailyQuestChests[Difficulty].Item1;
                int uncommon_chest_silver = QuestConstants.Daily.DailyQuestChests[Difficulty].Item2;
                int rare_chest_gold = QuestConstants.Daily.DailyQuestChests[Difficulty].Item3;

                // Lines keep a fixed order: XP, common, uncommon, rare. Example: xp 0 and chests
                // (2, 0, 1) give {"2 Common Chests", "1 Rare Chests"}.
                if (xp > 0)
                {
                    rewards.Add(xp.ToString() + " XP");
                }

                if (common_chest_wood > 0)
                {
                    rewards.Add(common_chest_wood.ToString() + " Common Chests");
                }

                if (uncommon_chest_silver > 0)
                {
                    rewards.Add(uncommon_chest_silver.ToString() + " Uncommon Chests");
                }

                if (rare_chest_gold > 0)
                {
                    rewards.Add(rare_chest_gold.ToString() + " Rare Chests");
                }
            }
            else if (type_index >= 0) // Onboarding Chain Quest
            {
                // Onboarding takes priority, so a type listed in both chains is handled here. The
                // reward is chosen by the quest's place in the chain and Difficulty is ignored.
                // OnboardingQuestXP and OnboardingQuestChests must have an entry at every position
                // that OnboardingQuests has.
                int xp = QuestConstants.OnBoarding.OnboardingQuestXP[type_index];
                int common_chest_wood = QuestConstants.OnBoarding.OnboardingQuestChests[type_index].Item1;
                int uncommon_chest_silver = QuestConstants.OnBoarding.OnboardingQuestChests[type_index].Item2;
                int rare_chest_gold = QuestConstants.OnBoarding.OnboardingQuestChests[type_index].Item3;

                // The same non-zero filtering and wording as the daily branch, so every kind of
                // quest produces identically formatted lines.
                if (xp > 0)
                {
                    rewards.Add(xp.ToString() + " XP");
                }

                if (common_chest_wood > 0)
                {
                    rewards.Add(common_chest_wood.ToString() + " Common Chests");
                }

                if (uncommon_chest_silver > 0)
                {
                    rewards.Add(uncommon_chest_silver.ToString() + " Uncommon Chests");
                }

                if (rare_chest_gold > 0)
                {
                    rewards.Add(rare_chest_gold.ToString() + " Rare Chests");
                }
            }
            else // Wave Event Chain Quest
            {
                // Reached only when wave_type_index is not negative. The wave chain's XP and chest
                // lists are read at that position, again ignoring Difficulty.
                int xp = QuestConstants.WavesEventChain.WaveEventQuestXP[wave_type_index];
                int common_chest_wood = QuestConstants.WavesEventChain.WaveEventQuestChests[wave_type_index].Item1;
                int uncommon_chest_silver = QuestConstants.WavesEventChain.WaveEventQuestChests[wave_type_index].Item2;
                int rare_chest_gold = QuestConstants.WavesEventChain.WaveEventQuestChests[wave_type_index].Item3;

                // Formatting matches the other two branches line for line.
                if (xp > 0)
                {
                    rewards.Add(xp.ToString() + " XP");
                }

                if (common_chest_wood > 0)
                {
                    rewards.Add(common_chest_wood.ToString() + " Common Chests");
                }

                if (uncommon_chest_silver > 0)
                {
                    rewards.Add(uncommon_chest_silver.ToString() + " Uncommon Chests");
                }

                if (rare_chest_gold > 0)
                {
                    rewards.Add(rare_chest_gold.ToString() + " Rare Chests");
                }
            }

            // A new list is built on each call, so changes a caller makes to it do not affect
            // later calls.
            return rewards;
        }

    }
}
