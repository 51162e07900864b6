/*
 * Runs a bash. StartBash plays it at a stamina-scaled speed, drains stamina and balance, stamps
 * the kick-or-bash time and saves the right grip bone position. Update runs the bash hit check
 * each tick through KickBashHelper, using the shield variant when a shield is equipped. Past the
 * midpoint it lets another action take over, and at completion it returns to idle.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod;

internal class MainBashHandler : AbstractMainCombatActionHandler
{
    public const float BashStartProgress = 0.35f;
    public const float BashEndProgress = 0.45f;
    public const float BashCancelProgress = 0.5f;

    public MainBashHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
    {
    }

    public override void Update(float time)
    {
        if (Agent.Get<HumanAgentData>().Inventory.ShieldEquipped == null)
            KickBashHelper.CheckBashProgress(Agent);
        else
            KickBashHelper.CheckShieldBashProgress(Agent);
        // After half progress, any intent other than another bash may start a new action. When
        // CheckForActions does so, this tick ends here.
        if (IntendedAction != CombatAction.Bash && Progress >= 0.5f)
        {
            if (CheckForActions())
                return;
        }
        if (Progress >= 1.0)
            IdleHandler.SetIdle();
    }

    public void StartBash()
    {
        Agent.PlayAction(1, WeaponSystem.Bash, AgentActionNetworkMode.NetworkMode_AllExceptMe, CombatHelper.CalculateStaminaSpeedMultiplier(Agent.Get<HumanAgentData>(), 0.8f));
        Stamina.DrainStaminaCheck(MainCombatSystem.BashStaminaDrain, true);
        Stamina.DrainBalance(MainCombatSystem.BashBalanceDrain, 0f, true);
        SetCollisions(false);
        Action = CombatAction.Bash;
        ActionFinished = false;
        SetSpeedModifier(0.9f);
        // StartBash clears the intent, so only input given after the bash began is seen by Update.
        IntendedAction = CombatAction.Null;
        LastKickOrBash = World.Time;
        // Stores the right grip bone's position at the moment the bash starts, in the agent's
        // shared combat data.
        Agent.Get<HumanAgentData>().Combat.SavedBonePosition = Agent.GetBonePosition((int)Common.Common.Bones.RGrip);
    }
}
