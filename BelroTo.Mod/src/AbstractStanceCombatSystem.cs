/*
 * An empty abstract combat system that adds a weapon stance type parameter to the base combat
 * system. Its constraints tie the agent combat type to a stance-aware melee combat over the same
 * system, weapon system, stance and hit processor types.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    /// <summary>
    /// The self-referencing constraint makes each subclass pass its own type as TCombatSystem. The
    /// new() constraint requires the weapon system to have a parameterless constructor.
    /// </summary>
    internal abstract class AbstractStanceCombatSystem<TAgentCombat, TMeleeHitProcessor, TRangedHitProcessor, TWeaponSystem, TCombatSystem, TStance> : 
        AbstractCombatSystem<TAgentCombat, TMeleeHitProcessor, TRangedHitProcessor, TWeaponSystem, TCombatSystem>
        where TAgentCombat : AbstractStanceMeleeCombat<TCombatSystem, TWeaponSystem, TStance, TAgentCombat, TMeleeHitProcessor, TRangedHitProcessor>
        where TMeleeHitProcessor : MeleeHitProcessor
        where TRangedHitProcessor : RangedHitProcessor
        where TWeaponSystem: AbstractWeaponSystem, new()
        where TCombatSystem : AbstractStanceCombatSystem<TAgentCombat, TMeleeHitProcessor, TRangedHitProcessor, TWeaponSystem, TCombatSystem, TStance>
        where TStance : WeaponStance
    {

    }
}
