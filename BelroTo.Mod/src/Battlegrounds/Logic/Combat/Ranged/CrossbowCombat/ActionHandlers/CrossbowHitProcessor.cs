/*
 * Crossbow hit processing reuses MainHitProcessor unchanged.
 */
using BelroTo.Mod.Battlegrounds.Logic.Combat.Melee;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.CrossbowCombat.ActionHandlers
{
    internal class CrossbowHitProcessor : MainHitProcessor
    {
    }
}
