/*
 * Plays a damage-dealt animation with normal speed and rotation and both collision flags off, then
 * waits for it to finish before handing over to another action or going idle.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class MainDamageDealtHandler : AbstractMainCombatActionHandler
    {
        public MainDamageDealtHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        {
        }

        public override void Update(float time)
        {
            // Short-circuiting means CheckForActions runs only once progress reaches the end.
            if (Progress >= 1.0f && !CheckForActions())
            {
                IdleHandler.SetIdle();
            }
        }

        public void StartDamageDealt(AgentAction action)
        {
            Action = CombatAction.DamageDealt;
            Agent.PlayAction(1, action);
            SetSpeedModifier(1.0f);
            SetRotationModifier(1.0f);
            SetCollisions(false, false);
        }
    }
}
