/*
 * Plays recovery after a kick stagger. Update waits for completion, then gives CheckForActions a
 * chance and falls back to idle only if it started nothing.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod;

internal class MainKickStaggerRecoverHandler : AbstractMainCombatActionHandler
{
    public MainKickStaggerRecoverHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
    {
    }

    public override void Update(float time)
    {
        if (Progress >= 1 && !CheckForActions())
            IdleHandler.SetIdle();
    }

    public void Start()
    {
        Agent.PlayAction(1, WeaponSystem.KickStaggerRecover, AgentActionNetworkMode.NetworkMode_AllExceptMe);
        Action = CombatAction.KickStaggerRecover;
        SetCollisions(false);
        SetSpeedModifier(0.4f);
    }
}
