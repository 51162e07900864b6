/*
 * Generic base that ties an agent's weapon-specific combat to one concrete combat system type. The
 * system is looked up in WeaponData.Systems by SpecificCombatType, and action handlers, the weapon
 * system and both hit processors are then exposed through that system with their concrete types.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
  abstract class AbstractWeaponSpecificCombat<TCombatSystem, TWeaponSystem, TAgentCombat, TMeleeHitProcessor, TRangedHitProcessor> : AbstractWeaponSpecificCombat
    where TCombatSystem : AbstractCombatSystem<TAgentCombat, TMeleeHitProcessor, TRangedHitProcessor, TWeaponSystem, TCombatSystem>
    where TWeaponSystem : AbstractWeaponSystem, new()
    where TAgentCombat : AbstractWeaponSpecificCombat<TCombatSystem, TWeaponSystem, TAgentCombat, TMeleeHitProcessor, TRangedHitProcessor>
    where TMeleeHitProcessor : MeleeHitProcessor
    where TRangedHitProcessor : RangedHitProcessor
  {
    public AbstractWeaponSpecificCombat(Agent agent) : base(agent)
    {
    }

    /// <summary>
    /// The cast runs on every access with no caching, and it throws if the system registered under
    /// SpecificCombatType is not a TCombatSystem.
    /// </summary>
    public virtual TCombatSystem CombatSystem => (TCombatSystem)WeaponData.Systems[SpecificCombatType];
    public virtual TWeaponSystem WeaponSystem => CombatSystem.Weapons[WeaponType];

    public override AbstractCombatActionHandler GetHandler(CombatAction action)
    {
      // Each fetch binds the handler to this combat before returning it, so the caller always gets
      // a handler pointing at the current agent's combat.
      var handler = CombatSystem.GetCombatActionHandler(action);
      handler.SetCombat(this);
      return handler;
    }

    public override MeleeHitProcessor MeleeHitProcessor => this.CombatSystem.MeleeHitProcessor;

    public override RangedHitProcessor RangedHitProcessor => this.CombatSystem.RangedHitProcessor;
  }
}
