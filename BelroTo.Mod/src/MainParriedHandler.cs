/*
 * Plays the reaction of an attacker whose attack was parried. From half progress, a defend intent
 * with a parry-type right-mouse move starts a counter-parry at IntendedAngle. Otherwise the
 * handler waits for completion, then starts a pending action or idles.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod;

internal class MainParriedHandler : AbstractMainCombatActionHandler
{
    public MainParriedHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
    {
    }

    public override void Update(float time)
    {
        // All three conditions must hold. With a defensive stance or shield block configured, the
        // early exit is skipped and the handler waits for completion.
        if (Progress >= 0.5f &&
            WeaponSystem.RightMouseMove == MainCombatMoveType.Parry &&
            IntendedAction == CombatAction.DefendRaise)
        {
            var nextParry = (MainCombatParry)CombatHelper.GetMoveByAngle(WeaponSystem.RightMouseActions, IntendedAngle);
            ParryHandler.StartParry(nextParry);
            return;
        }
        if (Progress >= 1.0)
        {
            if (!CheckForActions())
                IdleHandler.SetIdle();
        }
    }

    public void StartParried()
    {
        // Stance must still be the attack stance that was parried, since its ParriedAction is
        // played.
        Agent.PlayAction(1, ((MainCombatAttackStance)Stance).ParriedAction, AgentActionNetworkMode.NetworkMode_AllExceptMe);
        ActionFinished = false;
        Action = CombatAction.Parried;
        Stamina.DrainBalance(0.5f, 0.5f, true);
        SetCollisions(false);
        SetSpeedModifier(0.4f);
    }
}
