/*
 * Plays recovery after a bash stagger. Update lets any pending action take over at once, and
 * otherwise the handler returns to idle when the action completes.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod;

internal class MainBashStaggerRecoverHandler : AbstractMainCombatActionHandler
{
    public MainBashStaggerRecoverHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
    {
    }

    public override void Update(float time)
    {
        // CheckForActions runs at every progress value, so this recovery can be cut short at any
        // point.
        if (CheckForActions())
            return;
        if (Progress >= 1.0)
            IdleHandler.SetIdle();
    }

    public void Start()
    {
        Agent.PlayAction(1, WeaponSystem.BashStaggerRecover, AgentActionNetworkMode.NetworkMode_AllExceptMe);
        Action = CombatAction.BashStaggerRecover;
        SetCollisions(false);
        SetSpeedModifier(0.7f);
    }
}
