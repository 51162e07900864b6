/*
 * Narrows the untyped combat action handler to one concrete combat type, so derived handlers read
 * the typed combat, combat system and weapon system without casts. The combat object arrives
 * through SetCombat, and every typed accessor reads through it.
 */
using BelroTo.Common;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal abstract class AbstractCombatActionHandler<TSpecificCombat, TCombatSystem, TWeaponSystem, TMeleeHitProcessor, TRangedHitProcessor> : AbstractCombatActionHandler

        where TSpecificCombat : AbstractWeaponSpecificCombat<TCombatSystem, TWeaponSystem, TSpecificCombat, TMeleeHitProcessor, TRangedHitProcessor>
        where TCombatSystem : AbstractCombatSystem<TSpecificCombat, TMeleeHitProcessor, TRangedHitProcessor, TWeaponSystem, TCombatSystem>
        where TWeaponSystem : AbstractWeaponSystem, new()
        where TMeleeHitProcessor : MeleeHitProcessor
        where TRangedHitProcessor : RangedHitProcessor
    {
        protected TSpecificCombat Combat;

        public AbstractCombatActionHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        {
        }
        
        public override void SetCombat(AbstractWeaponSpecificCombat combat)
        {
            // The cast throws InvalidCastException for a combat of another concrete type, while
            // null passes through and leaves Combat null.
            Combat = (TSpecificCombat) combat;
        }

        public override AbstractWeaponSpecificCombat GetCombat()
        {
            return Combat;
        }

        /// <summary>
        /// Both accessors read through Combat, so SetCombat must have run first.
        /// </summary>
        protected TCombatSystem CombatSystem
        {
            get { return Combat.CombatSystem; }
        }

        protected TWeaponSystem WeaponSystem
        {
            get { return Combat.WeaponSystem; }
        }
    }
}
