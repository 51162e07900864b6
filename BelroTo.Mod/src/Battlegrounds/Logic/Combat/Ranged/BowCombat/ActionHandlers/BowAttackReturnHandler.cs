/*
 * Handles the bow's attack-return phase; its per-frame update is empty, so it adds nothing beyond
 * the base bow handler.
 */
using BelroTo.Sdk.Internals;


namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat.ActionHandlers {
    internal class BowAttackReturnHandler : AbstractBowCombatActionHandler {

        public BowAttackReturnHandler(AbstractCombatSystem combatSystem) : base(combatSystem) {
        }

        public override void Update(float time) {

        }

    }
}
