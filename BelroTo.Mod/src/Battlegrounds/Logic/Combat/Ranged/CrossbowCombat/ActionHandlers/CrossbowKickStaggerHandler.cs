/*
 * Reaction to being kicked. StartStagger plays the stagger, drains balance and stamina, stops
 * movement and can push the agent. Update then chains to the kick-stagger recovery handler instead
 * of going straight to idle.
 */
using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.CrossbowCombat.ActionHandlers
{
    internal class CrossbowKickStaggerHandler : AbstractCrossbowCombatActionHandler
    {
        public CrossbowKickStaggerHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        {
        }

        public override void Update(float time)
        {
            if (Progress >= 1f)
                KickStaggerRecoverHandler.Start();
        }

        public void StartStagger(float progressToCancel, float strength, Vector3 direction)
        {
            SetCollisions(false, false);
            Agent.PlayAction(1, WeaponSystem.KickStagger, AgentActionNetworkMode.All,
                CombatHelper.CalculateStaminaSpeedMultiplier(Agent.Get<HumanAgentData>(), 0.8f), 1f, 0f);
            Stamina.DrainBalance(1f, 0);
            Stamina.DrainStaminaCheck(0.03f, true, true);
            Action = CombatAction.KickedStagger;
            // The push adds direction times strength plus a small upward 0.3. Example: direction
            // (1,0,0) with strength 5 adds (5,0,0.3). A strength of 0 or less adds no push.
            if (strength > 0f)
                Agent.Velocity += direction * strength + new Vector3(0f, 0f, 0.3f);
            SetSpeedModifier(0f);
        }
    }
}
