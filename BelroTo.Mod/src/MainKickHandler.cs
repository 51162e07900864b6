/*
 * Runs a kick. StartKick plays it at a stamina-scaled speed, drains balance and stamina, and
 * clears the intent and the queued-attack flag. Each tick, Update checks kick hits and remembers
 * whether an attack was asked for during the kick. From half progress it either chains straight
 * into an attack wind-up or lets CheckForActions start something else. At completion it idles.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod;

internal class MainKickHandler : AbstractMainCombatActionHandler
{
    public const float KickStart = 0.15f;
    public const float KickEnd = 0.7f;

    public MainKickHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
    {
    }

    public override void Update(float time)
    {
        KickBashHelper.CheckKickProgress(Agent);
        // The last intent wins: attack sets InActiveAttack and defend clears it. The flag persists
        // across ticks, so a brief input before the midpoint still counts.
        if (IntendedAction == CombatAction.AttackReady)
            InActiveAttack = true;
        if (IntendedAction == CombatAction.DefendRaise)
            InActiveAttack = false;
        // A queued attack beats CheckForActions. The wind-up uses the attack stance nearest
        // IntendedAngle.
        if (Progress >= 0.5f && InActiveAttack)
        {
            AttackReadyHandler.StartReadying(CombatHelper.GetMoveByAngle<MainCombatAttackStance>(WeaponSystem.Attacks, IntendedAngle));
            return;
        }
        if (IntendedAction != CombatAction.Kick && Progress >= 0.5f)
        {
            if (CheckForActions())
                return;
        }
        if (Progress >= 1.0)
            IdleHandler.SetIdle();
    }

    public void StartKick()
    {
        Agent.PlayAction(1, WeaponSystem.Kick, AgentActionNetworkMode.NetworkMode_AllExceptMe, CombatHelper.CalculateStaminaSpeedMultiplier(Agent.Get<HumanAgentData>(), 0.8f));
        Stamina.DrainBalance(MainCombatSystem.KickBalanceDrain, 0, true);
        Stamina.DrainStaminaCheck(MainCombatSystem.KickStaminaDrain, true);
        Action = CombatAction.Kick;
        ActionFinished = false;
        IntendedAction = CombatAction.Null;
        SetCollisions(false);
        SetSpeedModifier(0f);
        LastKickOrBash = World.Time;
        // Reset here so an attack queued during an earlier kick does not carry into this one.
        InActiveAttack = false;
    }
}
