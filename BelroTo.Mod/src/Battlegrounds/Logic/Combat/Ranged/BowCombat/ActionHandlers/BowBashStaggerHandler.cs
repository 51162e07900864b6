/*
 * Plays the bow stagger after a bash hit. StartStagger starts the stagger animation, drains
 * balance and stamina, may knock the agent back and cuts movement speed to a tenth, and Update
 * hands over to bash stagger recovery once the animation completes.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat.ActionHandlers
{
    class BowBashStaggerHandler : AbstractBowCombatActionHandler
    {
        public BowBashStaggerHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        {
        }

        public override void Update(float time)
        {
            if (Progress >= 1f)
                BashStaggerRecoverHandler.Start();
        }

        public void StartStagger(float progressToCancel, float strength, Vector3 direction)
        {
            Agent.PlayAction(1, WeaponSystem.BashStagger, AgentActionNetworkMode.None, CombatHelper.CalculateStaminaSpeedMultiplier(Agent.Get<HumanAgentData>(), 0.85f));
            Action = CombatAction.BashedStagger;
            SetCollisions(false, false);
            Stamina.DrainBalance(0.8f);
            Stamina.DrainStaminaCheck(0.1f, true, true);

            if (strength > 0.0f)
            {
                // A positive strength adds direction times strength plus a small upward 0.3.
                // Strength 5 along (1, 0, 0) adds (5, 0, 0.3) to the velocity.
                Agent.Velocity += direction * strength + new Vector3(0f, 0f, 0.3f);
            }

            SetSpeedModifier(0.1f);
        }
    }
}
