/*
 * Lists the main combat moves, with None last at 5.
 */
namespace BelroTo.Mod
{
    public enum MainCombatMoveType
    {
        Stance = 0,
        DefensiveStance = 1,
        ShieldBlock = 2,
        Parry = 3,
        StrongAttack = 4,
        None = 5
    }
}
