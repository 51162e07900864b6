/*
 * Crossbow handler whose per-frame Update is empty, so it makes no transitions of its own.
 */
namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.CrossbowCombat.ActionHandlers
{
    internal class CrossbowAttackReturnHandler : AbstractCrossbowCombatActionHandler
    {
        public CrossbowAttackReturnHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        { }

        public override void Update(float time)
        { }
    }
}
