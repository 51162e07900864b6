/*
 * Handles being kicked. StartStagger plays the stagger at a stamina-scaled speed, drains balance
 * and stamina, may push the agent, and sets a zero speed modifier. Update starts the kick-stagger
 * recovery when the action completes.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod;

internal class MainKickStaggerHandler : AbstractMainCombatActionHandler
{
    public MainKickStaggerHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
    {
    }

    public override void Update(float time)
    {
        if (Progress >= 1.0)
            KickStaggerRecoverHandler.Start();
    }

    public void StartStagger(float strength, Vector3 direction)
    {
        SetCollisions(false);
        Agent.PlayAction(1, WeaponSystem.KickStagger, AgentActionNetworkMode.NetworkMode_AllExceptMe, CombatHelper.CalculateStaminaSpeedMultiplier(Agent.Get<HumanAgentData>(), 0.8f));
        Stamina.DrainBalance(MainCombatSystem.KickedStaggerBalanceDrain, 0f, true);
        Stamina.DrainStaminaCheck(MainCombatSystem.KickedStaggerStaminaDrain, true, true);
        Action = CombatAction.KickedStagger;
        // The push is applied only for positive strength. Direction times strength, plus 0.3 on z,
        // is added to velocity, so strength 0 leaves velocity untouched.
        if (strength > 0)
            Agent.Velocity += (direction * strength) + new Vector3(0f, 0f, 0.3f);
        SetSpeedModifier(0f);
    }
}
