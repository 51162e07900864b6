/*
 * Abstract combat action handler that keeps the combat system from its constructor in a protected
 * property. It also stores whatever weapon-specific combat SetCombat receives and returns it from
 * GetCombat; Combat stays null until SetCombat is called.
 */
using BelroTo.Sdk.Logging;

namespace BelroTo.Mod {
    /// <summary>
    /// General combat action handler class to use
    /// </summary>
    abstract class AbstractCommonActionHandler : AbstractCombatActionHandler {

        public AbstractCommonActionHandler( AbstractCombatSystem combatSystem )
            : base( combatSystem ) {
            CombatSystem = combatSystem;
        }

        protected AbstractCombatSystem CombatSystem { get; private set; }

        public override void SetCombat( AbstractWeaponSpecificCombat combat ) {
            Combat = combat;
        }

        public override AbstractWeaponSpecificCombat GetCombat() {
            return Combat;
        }


        protected AbstractWeaponSpecificCombat Combat;
    }
}
