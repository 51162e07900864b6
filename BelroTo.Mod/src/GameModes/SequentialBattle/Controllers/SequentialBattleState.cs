/*
 * Lists a sequential battle's phases, from no point selected to the battle's end.
 */
namespace BelroTo.Mod.GameModes.SequentialBattle.Controllers
{
    public enum SequentialBattleState
    {
        PointNotSelected = 0,
        PreparingToContest = 1,
        PointCaptureAvailable = 2,
        BattleEnds = 3,
    }
}
