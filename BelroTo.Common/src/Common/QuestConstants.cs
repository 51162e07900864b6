/*
 * Holds the static quest tables: for each quest type and difficulty, the objectives to track and
 * the target for each, plus reward lists and groupings for daily, onboarding and waves-event
 * quests. GetObjectives and GetMaxProgress each find one row of QuestObjectives by type and
 * difficulty. QuestIsComplete compares a QuestDto's progress array with that row's targets
 * position by position. GetEpochTime turns a DateTime into whole seconds since the Unix epoch. All
 * data lives in public static fields, so a change made through any of the returned lists is seen
 * by every later caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common.Battlegrounds.Dto;

namespace BelroTo.Common.Common
{
    internal class QuestConstants
    {
        public const int QUESTS_FOR_SHOP = 3;
        /// <summary>
        /// Built with DateTimeKind.Utc. DateTime subtraction ignores Kind, so a local time passed
        /// to GetEpochTime is measured as if it were UTC.
        /// </summary>
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Math.Floor rounds down before the int cast. A time 90.7 seconds after the epoch gives
        /// 90. A time 0.5 seconds before it gives -1, not 0.
        /// </summary>
        public static int GetEpochTime(DateTime time) => (int)Math.Floor((time - Epoch).TotalSeconds);

        /// <summary>
        /// One row per (quest type, difficulty) pair. Item3 lists the objectives and Item4 lists
        /// the targets, matched by index, so Item4[i] is the amount needed for Item3[i]; every row
        /// here has the two lists the same length. Ladder types such as ShieldMaster have rows for
        /// difficulties 0 to 4. Onboarding and event types have only difficulty 0. Adding a quest
        /// or difficulty means adding a row here. Otherwise the lookups below cannot find it. Keep
        /// each new row's two lists the same length.
        /// </summary>
        public static List<Tuple<QuestType, int, List<QuestObjective>, List<int>>> QuestObjectives = new List<Tuple<QuestType, int, List<QuestObjective>, List<int>>>()
        {
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.BasicOneHanded, 0, new List<QuestObjective>{QuestObjective.ArenaBots, QuestObjective.WavesBots }, new List<int>{3, 5} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.BasicOneHanded, 1, new List<QuestObjective>{QuestObjective.ArenaBots, QuestObjective.WavesBots }, new List<int>{5, 8} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.BasicOneHanded, 2, new List<QuestObjective>{QuestObjective.ArenaBots, QuestObjective.WavesBots }, new List<int>{8, 12} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.BasicOneHanded, 3, new List<QuestObjective>{QuestObjective.ArenaBots, QuestObjective.WavesBots }, new List<int>{12, 15} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.BasicOneHanded, 4, new List<QuestObjective>{QuestObjective.ArenaBots, QuestObjective.WavesBots }, new List<int>{15, 18} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.TwoHandMaster, 0, new List<QuestObjective>{QuestObjective.TwoHandedAssists, QuestObjective.TwoHandedDamage }, new List<int>{10, 750} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.TwoHandMaster, 1, new List<QuestObjective>{QuestObjective.TwoHandedAssists, QuestObjective.TwoHandedDamage }, new List<int>{15, 2500} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.TwoHandMaster, 2, new List<QuestObjective>{QuestObjective.TwoHandedKills, QuestObjective.TwoHandedBlocked, QuestObjective.TwoHandedStabKills }, new List<int>{5, 50, 5} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.TwoHandMaster, 3, new List<QuestObjective>{QuestObjective.TwoHandedKills, QuestObjective.TwoHandedBlocked, QuestObjective.TwoHandedStabKills }, new List<int>{12, 120, 10} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.TwoHandMaster, 4, new List<QuestObjective>{QuestObjective.TwoHandedKills, QuestObjective.TwoHandedBlocked, QuestObjective.TwoHandedOverheadKills, QuestObjective.HighEncumKillStreak }, new List<int>{25, 200, 5, 5} )},
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.OneHandMaster, 0, new List<QuestObjective>{QuestObjective.OneHandedAssists, QuestObjective.OneHandedDamage }, new List<int>{10, 400} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.OneHandMaster, 1, new List<QuestObjective>{QuestObjective.OneHandedAssists, QuestObjective.OneHandedDamage }, new List<int>{15, 1000} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.OneHandMaster, 2, new List<QuestObjective>{QuestObjective.OneHandedKills, QuestObjective.OneHandedBlocked, QuestObjective.OneHandedParry }, new List<int>{5, 50, 5} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.OneHandMaster, 3, new List<QuestObjective>{QuestObjective.OneHandedKills, QuestObjective.OneHandedBlocked, QuestObjective.OneHandedParry }, new List<int>{12, 120, 15} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.OneHandMaster, 4, new List<QuestObjective>{QuestObjective.OneHandedKills, QuestObjective.OneHandedBlocked, QuestObjective.OneHandedStabKills, QuestObjective.SprintingKills }, new List<int>{25, 200, 5, 5} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.PolearmMaster, 0, new List<QuestObjective>{QuestObjective.PolearmAssists, QuestObjective.PolearmDamage }, new List<int>{10, 750} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.PolearmMaster, 1, new List<QuestObjective>{QuestObjective.PolearmAssists, QuestObjective.PolearmDamage }, new List<int>{15, 2500} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.PolearmMaster, 2, new List<QuestObjective>{QuestObjective.PolearmKills, QuestObjective.PolearmBlocked, QuestObjective.PolearmHeadshots }, new List<int>{5, 50, 15} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.PolearmMaster, 3, new List<QuestObjective>{QuestObjective.PolearmKills, QuestObjective.PolearmBlocked, QuestObjective.PolearmHeadshots }, new List<int>{12, 120, 30} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.PolearmMaster, 4, new List<QuestObjective>{QuestObjective.PolearmKills, QuestObjective.PolearmBlocked, QuestObjective.PolearmStabKills, QuestObjective.HighWeaponWeightOverheadKills }, new List<int>{25, 200, 5, 5} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.ShieldMaster, 0, new List<QuestObjective>{QuestObjective.ShieldAssists, QuestObjective.ShieldDamage }, new List<int>{10, 750} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.ShieldMaster, 1, new List<QuestObjective>{QuestObjective.ShieldAssists, QuestObjective.ShieldDamage, QuestObjective.ShieldBlockDamage }, new List<int>{15, 1000, 50} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.ShieldMaster, 2, new List<QuestObjective>{QuestObjective.ShieldKills, QuestObjective.ShieldBlocked, QuestObjective.ShieldBashes }, new List<int>{5, 50, 15} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.ShieldMaster, 3, new List<QuestObjective>{QuestObjective.ShieldKills, QuestObjective.ShieldBlocked, QuestObjective.ShieldBashes }, new List<int>{12, 120, 30} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.ShieldMaster, 4, new List<QuestObjective>{QuestObjective.ShieldKills, QuestObjective.ShieldBlocked, QuestObjective.ShieldArrowsBlocked, QuestObjective.ForGloryAndHonor }, new List<int>{25, 200, 25, 5} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.BowMaster, 0, new List<QuestObjective>{QuestObjective.BowAssists, QuestObjective.BowDamage }, new List<int>{10, 150} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.BowMaster, 1, new List<QuestObjective>{QuestObjective.BowAssists, QuestObjective.BowDamage }, new List<int>{30, 375} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.BowMaster, 2, new List<QuestObjective>{QuestObjective.BowKills, QuestObjective.BowHeadshots, QuestObjective.BowOffHandKills }, new List<int>{5, 1, 3} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.BowMaster, 3, new List<QuestObjective>{QuestObjective.BowKills, QuestObjective.BowHeadshots, QuestObjective.BowOffHandKills }, new List<int>{12, 3, 6} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.BowMaster, 4, new List<QuestObjective>{QuestObjective.BowKills, QuestObjective.BowHeadshots, QuestObjective.BowDamageStreak, QuestObjective.BowLegShotKills }, new List<int>{25, 5, 325, 5} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.CrossbowMaster, 0, new List<QuestObjective>{QuestObjective.CrossbowAssists, QuestObjective.CrossbowDamage }, new List<int>{10, 250} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.CrossbowMaster, 1, new List<QuestObjective>{QuestObjective.CrossbowAssists, QuestObjective.CrossbowDamage }, new List<int>{30, 625} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.CrossbowMaster, 2, new List<QuestObjective>{QuestObjective.CrossbowKills, QuestObjective.CrossbowHeadshots, QuestObjective.CrossbowOffHandKills }, new List<int>{5, 1, 3} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.CrossbowMaster, 3, new List<QuestObjective>{QuestObjective.CrossbowKills, QuestObjective.CrossbowHeadshots, QuestObjective.CrossbowOffHandKills }, new List<int>{12, 3, 6} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.CrossbowMaster, 4, new List<QuestObjective>{QuestObjective.CrossbowKills, QuestObjective.CrossbowHeadshots, QuestObjective.CrossbowDamageStreak, QuestObjective.CrossbowFlagCaptures }, new List<int>{25, 5, 625, 5} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.ArenaArtesan, 0, new List<QuestObjective>{QuestObjective.ArenaChests, QuestObjective.ArenaBots }, new List<int>{3, 10} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.ArenaArtesan, 1, new List<QuestObjective>{QuestObjective.ArenaChests, QuestObjective.ArenaBots }, new List<int>{10, 30} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.ArenaArtesan, 2, new List<QuestObjective>{QuestObjective.ArenaChests, QuestObjective.ArenaPlayerKills, QuestObjective.ArenaChestsStreak }, new List<int>{15, 5, 2} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.ArenaArtesan, 3, new List<QuestObjective>{QuestObjective.ArenaChests, QuestObjective.ArenaBots, QuestObjective.ArenaPlayerKills, QuestObjective.ArenaChestsStreak }, new List<int>{30, 50, 10, 3} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.ArenaArtesan, 4, new List<QuestObjective>{QuestObjective.ArenaChests, QuestObjective.ArenaBots, QuestObjective.ArenaPlayerKills, QuestObjective.ArenaChestsLowHealth }, new List<int>{30, 80, 20, 5} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.HoldYourGroundHero, 0, new List<QuestObjective>{QuestObjective.ReachWave, QuestObjective.WavesBots }, new List<int>{5, 10} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.HoldYourGroundHero, 1, new List<QuestObjective>{QuestObjective.ReachWave, QuestObjective.WavesBots }, new List<int>{15, 30} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.HoldYourGroundHero, 2, new List<QuestObjective>{QuestObjective.ReachWave, QuestObjective.WavesBots, QuestObjective.WaveStreak }, new List<int>{20, 50, 5} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.HoldYourGroundHero, 3, new List<QuestObjective>{QuestObjective.ReachWave, QuestObjective.WavesBots, QuestObjective.WaveStreak }, new List<int>{30, 75, 10} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.HoldYourGroundHero, 4, new List<QuestObjective>{QuestObjective.ReachWave, QuestObjective.WavesBots, QuestObjective.MVPWaves }, new List<int>{35, 100, 3} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.Skirmisher, 0, new List<QuestObjective>{QuestObjective.PlaySkirmish, QuestObjective.AssistsSkirmish }, new List<int>{1, 5} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.Skirmisher, 1, new List<QuestObjective>{QuestObjective.PlaySkirmish, QuestObjective.AssistsSkirmish }, new List<int>{2, 15} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.Skirmisher, 2, new List<QuestObjective>{QuestObjective.WinSkirmish, QuestObjective.KillsSkirmish, QuestObjective.FlagCaptureSkirmish }, new List<int>{2, 5, 1} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.Skirmisher, 3, new List<QuestObjective>{QuestObjective.WinSkirmish, QuestObjective.KillsSkirmish, QuestObjective.FlagCaptureSkirmish, QuestObjective.SurviveRoundSkirmish }, new List<int>{3, 12, 2, 3} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.Skirmisher, 4, new List<QuestObjective>{QuestObjective.KillsSkirmish, QuestObjective.FlagCaptureSkirmish, QuestObjective.KillstreakSkirmish, QuestObjective.SurviveSkirmish }, new List<int>{25, 3, 5, 1} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.Conqueror, 0, new List<QuestObjective>{QuestObjective.PlayConquest, QuestObjective.AssistsConquest }, new List<int>{1, 5} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.Conqueror, 1, new List<QuestObjective>{QuestObjective.PlayConquest, QuestObjective.AssistsConquest }, new List<int>{2, 15} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.Conqueror, 2, new List<QuestObjective>{QuestObjective.WinConquest, QuestObjective.KillsConquest, QuestObjective.FlagCaptureConquest }, new List<int>{2, 5, 3} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.Conqueror, 3, new List<QuestObjective>{QuestObjective.WinConquest, QuestObjective.KillsConquest, QuestObjective.FlagCaptureConquest }, new List<int>{3, 12, 5} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.Conqueror, 4, new List<QuestObjective>{QuestObjective.WinConquest, QuestObjective.KillsConquest, QuestObjective.FlagCaptureConquest, QuestObjective.MVPConquest }, new List<int>{4, 25, 8, 1} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.BasicDuel, 0, new List<QuestObjective>{QuestObjective.DuelBots}, new List<int>{1} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.BasicArena, 0, new List<QuestObjective>{QuestObjective.ArenaBots}, new List<int>{1} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.BasicWaves, 0, new List<QuestObjective>{QuestObjective.WavesBots}, new List<int>{3} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.BasicTwoHanded, 0, new List<QuestObjective>{QuestObjective.TwoHandedAssistsAnyMode}, new List<int>{1} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.BasicBattleList, 0, new List<QuestObjective>{QuestObjective.ViewBattleList}, new List<int>{1} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.BasicBow, 0, new List<QuestObjective>{QuestObjective.BowAssistsAnyMode}, new List<int>{1} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.BasicShield, 0, new List<QuestObjective>{QuestObjective.ShieldAssistsAnyMode}, new List<int>{2} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.WavesEvent1, 0, new List<QuestObjective>{QuestObjective.KillPeasants, QuestObjective.ReachWave}, new List<int>{15, 5} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.WavesEvent2, 0, new List<QuestObjective>{QuestObjective.KillAssassins, QuestObjective.KillGuards, QuestObjective.KillScouts , QuestObjective.ReachWave}, new List<int>{2, 2, 2, 10} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.WavesEvent3, 0, new List<QuestObjective>{QuestObjective.KillKnights, QuestObjective.KillWarriors, QuestObjective.KillChargers, QuestObjective.ReachWave}, new List<int>{3, 3, 3, 20} ) },
            {new Tuple<QuestType, int, List<QuestObjective>, List<int>>(QuestType.WavesEvent4, 0, new List<QuestObjective>{QuestObjective.KillBosses, QuestObjective.ReachWave}, new List<int>{5, 35} ) },
        };

        /// <summary>
        /// Objectives that are listed here for membership checks only. In this class,
        /// QuestIsComplete treats them like any other objective, comparing progress with the
        /// target. Each entry is an objective that appears in at least one QuestObjectives row;
        /// ReachWave, for example, appears in the HoldYourGroundHero rows and in every waves-event
        /// row.
        /// </summary>
        public static List<QuestObjective> NonIncrementalObjectives = new List<QuestObjective>()
        {
            QuestObjective.ReachWave,
            QuestObjective.KillstreakSkirmish,
            QuestObjective.ArenaChestsStreak,
            QuestObjective.WaveStreak,
            QuestObjective.BowDamageStreak,
            QuestObjective.CrossbowDamageStreak,
            QuestObjective.HighEncumKillStreak,
            QuestObjective.ForGloryAndHonor
        };

        /// <summary>
        /// Its single entry, ViewBattleList, is the only objective of the BasicBattleList row in
        /// the table above.
        /// </summary>
        public static List<QuestObjective> OfflineObjectives = new List<QuestObjective>()
        {
            QuestObjective.ViewBattleList
        };

        /// <summary>
        /// Returns the target list (Item4) of the first row matching both type and difficulty.
        /// Example: ShieldMaster with difficulty 1 gives {15, 1000, 50}. When no row matches,
        /// FirstOrDefault yields null and reading Item4 throws NullReferenceException. The returned
        /// list is the table's own instance, so writing to it changes the targets for every later
        /// caller.
        /// </summary>
        public static List<int> GetMaxProgress(QuestType type, int difficulty)
        {
            // Where plus FirstOrDefault scans the rows in order. If two rows shared a type and
            // difficulty, only the earlier one would ever be returned.
            return QuestObjectives.Where(o => o.Item1 == type && o.Item2 == difficulty).FirstOrDefault().Item4;
        }

        /// <summary>
        /// Same lookup as GetMaxProgress, but returns Item3, the objective list, in the same order
        /// as the targets. BowMaster with difficulty 2 gives BowKills, BowHeadshots and
        /// BowOffHandKills, whose targets are 5, 1 and 3. An unknown pair throws
        /// NullReferenceException in the same way, and the returned list is likewise the shared
        /// instance.
        /// </summary>
        public static List<QuestObjective> GetObjectives(QuestType type, int difficulty)
        {
            return QuestObjectives.Where(o => o.Item1 == type && o.Item2 == difficulty).FirstOrDefault().Item3;
        }

        /// <summary>
        /// Counts, quest types and rewards for daily quests. The three counts add up to 5, which is
        /// also the number of entries in DailyQuestXP and in DailyQuestChests.
        /// </summary>
        public class Daily
        {
            public const int EASY_QUESTS = 2;
            public const int NORMAL_QUESTS = 2;
            public const int HARD_QUESTS = 1;

            /// <summary>
            /// Ten quest types, each of which has rows for difficulties 0 to 4 in QuestObjectives,
            /// so any difficulty in that range can be looked up for them.
            /// </summary>
            public static List<QuestType> DailyQuests = new List<QuestType>()
            {
                QuestType.OneHandMaster,
                QuestType.ShieldMaster,
                QuestType.TwoHandMaster,
                QuestType.PolearmMaster,
                QuestType.BowMaster,
                QuestType.CrossbowMaster,
                QuestType.Conqueror,
                QuestType.ArenaArtesan,
                QuestType.Skirmisher,
                QuestType.HoldYourGroundHero
            };

            /// <summary>
            /// Five values that rise from 100 to 1000, the same count as the difficulty levels 0 to
            /// 4 used by the daily quest types.
            /// </summary>
            public static List<int> DailyQuestXP = new List<int>() { 100, 200, 300, 500, 1000 };

            /// <summary>
            /// Each tuple holds three integer counts. Only the last entry, (0, 2, 1), has a nonzero
            /// third item, and the first two entries use only the first item.
            /// </summary>
            public static List<Tuple<int, int, int>> DailyQuestChests = new List<Tuple<int, int, int>>()
            {
                new Tuple<int, int, int>(3, 0, 0),
                new Tuple<int, int, int>(4, 0, 0),
                new Tuple<int, int, int>(0, 2, 0),
                new Tuple<int, int, int>(0, 3, 0),
                new Tuple<int, int, int>(0, 2, 1)
            };
        }

        /// <summary>
        /// Onboarding quests, split into two waves, with one XP value and one chest tuple per
        /// quest.
        /// </summary>
        public class OnBoarding
        {
            /// <summary>
            /// Seven types. Each has a single difficulty-0 row with one objective, so lookups for
            /// them must pass difficulty 0.
            /// </summary>
            public static List<QuestType> OnboardingQuests = new List<QuestType>()
            {
                QuestType.BasicDuel,
                QuestType.BasicArena,
                QuestType.BasicWaves,
                QuestType.BasicTwoHanded,
                QuestType.BasicBattleList,
                QuestType.BasicBow,
                QuestType.BasicShield
            };

            /// <summary>
            /// The first three entries of OnboardingQuests, in the same order. Together with
            /// OnboardingWaveTwo it covers that list with no overlap.
            /// </summary>
            public static List<QuestType> OnboardingWaveOne = new List<QuestType>()
            {
                QuestType.BasicDuel,
                QuestType.BasicArena,
                QuestType.BasicWaves
            };

            /// <summary>
            /// The last four entries of OnboardingQuests. A quest added to OnboardingQuests is in
            /// neither wave unless it is also added here or to OnboardingWaveOne.
            /// </summary>
            public static List<QuestType> OnboardingWaveTwo = new List<QuestType>()
            {
                QuestType.BasicTwoHanded,
                QuestType.BasicBattleList,
                QuestType.BasicBow,
                QuestType.BasicShield
            };

            /// <summary>
            /// Seven tuples, the same count as OnboardingQuests. The final entry is the only one
            /// with a nonzero third item.
            /// </summary>
            public static List<Tuple<int, int, int>> OnboardingQuestChests = new List<Tuple<int, int, int>>()
            {
                new Tuple<int, int, int>(2, 0, 0),
                new Tuple<int, int, int>(3, 0, 0),
                new Tuple<int, int, int>(5, 0, 0),
                new Tuple<int, int, int>(0, 1, 0),
                new Tuple<int, int, int>(1, 2, 0),
                new Tuple<int, int, int>(0, 3, 0),
                new Tuple<int, int, int>(0, 0, 1)
            };

            /// <summary>
            /// Seven values, the same count as OnboardingQuests and OnboardingQuestChests.
            /// </summary>
            public static List<int> OnboardingQuestXP = new List<int>() { 150, 150, 300, 300, 300, 300, 500 };
        }

        /// <summary>
        /// The four-step waves event, with one reward tuple and one XP value per step.
        /// </summary>
        public class WavesEventChain
        {
            /// <summary>
            /// Each event type has only a difficulty-0 row in QuestObjectives. Their ReachWave
            /// targets rise from 5 to 10, 20 and 35, in list order.
            /// </summary>
            public static List<QuestType> WaveEventQuests = new List<QuestType>()
            {
                QuestType.WavesEvent1,
                QuestType.WavesEvent2,
                QuestType.WavesEvent3,
                QuestType.WavesEvent4
            };

            /// <summary>
            /// Four tuples, the same count as WaveEventQuests. They match the last four
            /// DailyQuestChests entries.
            /// </summary>
            public static List<Tuple<int, int, int>> WaveEventQuestChests = new List<Tuple<int, int, int>>()
            {
                new Tuple<int, int, int>(4, 0, 0),
                new Tuple<int, int, int>(0, 2, 0),
                new Tuple<int, int, int>(0, 3, 0),
                new Tuple<int, int, int>(0, 2, 1)
            };

            /// <summary>
            /// Four values, the same count as WaveEventQuests. They match the last four
            /// DailyQuestXP values.
            /// </summary>
            public static List<int> WaveEventQuestXP = new List<int>() { 200, 300, 500, 1000 };
        }

        /// <summary>
        /// Maps eleven quest types to a ServerType. The weapon-master types, BasicOneHanded and the
        /// onboarding types from BasicTwoHanded to BasicShield have no entry. Reading one of those
        /// with the indexer throws KeyNotFoundException, so callers need TryGetValue or
        /// ContainsKey. All four waves-event types and both waves-based quest types map to Waves.
        /// </summary>
        public static Dictionary<QuestType, ServerType> QuestPrimaryMode = new Dictionary<QuestType, ServerType>()
        {
            { QuestType.BasicDuel, ServerType.Lobby },
            { QuestType.BasicArena, ServerType.Arena },
            { QuestType.BasicWaves, ServerType.Waves },
            { QuestType.HoldYourGroundHero, ServerType.Waves },
            { QuestType.ArenaArtesan, ServerType.Arena },
            { QuestType.Skirmisher, ServerType.Skirmish },
            { QuestType.Conqueror, ServerType.SequentialBattle },
            { QuestType.WavesEvent1, ServerType.Waves },
            { QuestType.WavesEvent2, ServerType.Waves },
            { QuestType.WavesEvent3, ServerType.Waves },
            { QuestType.WavesEvent4, ServerType.Waves }
        };

        /// <summary>
        /// Loops over the quest's progress array and returns false at the first entry below its
        /// target; an entry equal to or above its target counts as done. Example: ShieldMaster
        /// difficulty 1 has targets {15, 1000, 50}. Progress {15, 1200, 49} fails at index 2
        /// because 49 &lt; 50. An empty progress array returns true. Progress longer than the
        /// target list throws ArgumentOutOfRangeException. A shorter one leaves the extra targets
        /// unchecked.
        /// </summary>
        public static bool QuestIsComplete(QuestDto quest)
        {
            // Throws NullReferenceException if the quest's type and difficulty have no row in
            // QuestObjectives.
            List<int> maxProgress = QuestConstants.GetMaxProgress(quest.QuestType, quest.Difficulty);
            // The loop bound comes from the quest's own array, not from maxProgress, so the array
            // length must match the row's target count.
            for (int i = 0; i < quest.ObjectiveProgress.Length; i++)
                if (quest.ObjectiveProgress[i] < maxProgress[i])
                    return false;
            return true;
        }
    }
}
