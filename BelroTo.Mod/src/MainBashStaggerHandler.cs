/*
 * Handles being hit by a bash. StartStagger plays the stagger at a stamina-scaled speed, drains
 * balance and stamina, may push the agent, and nearly stops movement. Update passes to the
 * stagger-recover handler once the action completes.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod;

internal class MainBashStaggerHandler : AbstractMainCombatActionHandler
{
    public MainBashStaggerHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
    {
    }

    public override void Update(float time)
    {
        if (Progress >= 1f)
            BashStaggerRecoverHandler.Start();
    }

    public void StartStagger(float progressToCancel, float strength, Vector3 direction)
    {
        Agent.PlayAction(1, WeaponSystem.BashStagger, AgentActionNetworkMode.NetworkMode_AllExceptMe, CombatHelper.CalculateStaminaSpeedMultiplier(Agent.Get<HumanAgentData>(), 0.85f));
        Action = CombatAction.BashedStagger;
        SetCollisions(false);
        Stamina.DrainBalance(MainCombatSystem.BashedStaggerBalanceDrain, 0, true);
        Stamina.DrainStaminaCheck(MainCombatSystem.BashedStaggerStaminaDrain, true, true);
        // The push is applied only for positive strength and adds a fixed 0.3 on z. For example,
        // direction (1,0,0) with strength 2 adds (2,0,0.3) to velocity.
        if (strength > 0)
            Agent.Velocity += (direction * strength) + new Vector3(0f, 0f, 0.3f);
        SetSpeedModifier(0.1f);
    }
}
