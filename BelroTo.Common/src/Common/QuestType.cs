/*
 * Quest kinds numbered 0 to 24, followed by Length, which counts the distinct quests above it, and
 * then aliases that reuse earlier values.
 */
namespace BelroTo.Common.Common
{
    public enum QuestType
    {
        BlitzTheBots,
        OneHandMaster,
        ShieldMaster,
        PolearmMaster,
        TwoHandMaster,
        BowMaster,
        CrossbowMaster,
        WeaponMaster,
        HoldYourGroundHero,
        ArenaArtesan,
        Bloodlust,
        Conqueror,
        Skirmisher,
        MilitariMaster,
        BasicDuel,
        BasicArena,
        BasicWaves,
        BasicTwoHanded,
        BasicBattleList,
        BasicBow,
        BasicShield,
        WavesEvent1,
        WavesEvent2,
        WavesEvent3,
        WavesEvent4,
        /// <summary>
        /// Length is 25 because 25 members precede it; a quest added above it raises the count, one
        /// added below it is not counted.
        /// </summary>
        Length,
        /// <summary>
        /// Aliases from here on reuse earlier values, so they leave Length unchanged; WaveEvent0 to
        /// WaveEvent3 map to WavesEvent1 to WavesEvent4, one apart in their names.
        /// </summary>
        OneHandedMaster = OneHandMaster,
        TwoHandedMaster = TwoHandMaster,
        KillBots = BlitzTheBots,
        BasicOneHanded = BlitzTheBots,
        BattleDuel = BasicDuel,
        BattleArena = BasicArena,
        BattleHYG = BasicWaves,
        BattleTwoHand = BasicTwoHanded,
        DailyBow = BasicBow,
        DailyShield = BasicShield,
        DailySkirmish = BasicBattleList,
        WaveEvent0 = WavesEvent1,
        WaveEvent1 = WavesEvent2,
        WaveEvent2 = WavesEvent3,
        WaveEvent3 = WavesEvent4,
    }
}
