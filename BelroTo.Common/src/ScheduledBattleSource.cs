/*
 * Lists the nine origins a scheduled battle can have, valued 0 to 8.
 */
namespace BelroTo.Common
{
    public enum ScheduledBattleSource {
        RegularEvent,
        StrategicMap,
        AdHoc,
        AutoFestival,
        PlayerChallenge,
        Raid,
        SelfCreatedRandomTeams,
        TownRaid,
        WarTent,
    }
}
