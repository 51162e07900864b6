/*
 * An empty subclass of MainHitProcessor that adds no behaviour of its own.
 */
using BelroTo.Common.Common;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat.ActionHandlers
{
    internal class BowHitProcessor : MainHitProcessor
    {
    }
}
