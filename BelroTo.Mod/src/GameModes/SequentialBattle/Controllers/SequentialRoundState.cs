/*
 * Says which team defends in a sequential round, or that both teams attack.
 */
namespace BelroTo.Mod.GameModes.SequentialBattle.Controllers
{
    public enum SequentialRoundState
    {
        NotDefined = 0,
        BothTeamsAttacking = 1,
        Team1Defending = 2,
        Team2Defending = 3
    }
}
