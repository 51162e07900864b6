/*
 * Lists the events that can earn CP, numbered 0 to 4.
 */
namespace BelroTo.Mod.Battlegrounds.Logic.Battlegrounds
{
    public enum CpRewards
    {
        BattleWon = 0,
        BattlePlayed = 1,
        DailyWin = 2,
        ConquestObjectives = 3,
        Chest = 4
    }
}
