/*
 * Runs a parry. StartParry clears the intent, plays the chosen parry, drains balance, keeps the
 * move in Parry and enables collisions. ParrySucceed turns a successful parry into a riposte
 * wind-up at the stored RiposteAngle. From 0.8 progress, both Update and CanStartNewAction let a
 * new action begin.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod;

internal class MainParryHandler : AbstractMainCombatActionHandler
{
    public MainParryHandler(AbstractCombatSystem combatSystem) : base(combatSystem) { }

    public override void Update(float time)
    {
        if (Progress >= 0.8)
        {
            if (CheckForActions())
                return;
        }
        if (Progress >= 1.0)
            IdleHandler.SetIdle();
    }

    public void StartParry(MainCombatParry parry)
    {
        IntendedAction = CombatAction.Null;
        Agent.PlayAction(1, parry.ParryAction, AgentActionNetworkMode.NetworkMode_AllExceptMe);
        Stamina.DrainBalance(0.1f, 0.9f, false);
        Action = CombatAction.Parry;
        Parry = parry;
        SetSpeedModifier(0.9f);
        // Collisions are switched on here, while the kick, bash and stagger handlers switch them
        // off.
        SetCollisions(true);
    }

    public void ParrySucceed()
    {
        // Parry must already hold the move set by StartParry, because its RiposteAngle picks the
        // riposte stance.
        AttackReadyHandler.StartReadying(CombatHelper.GetMoveByAngle<MainCombatAttackStance>(WeaponSystem.Attacks, Parry.RiposteAngle));
        BelroTo.QuestEvents?.OnAgentParried(Agent);
        // AttackHold is neither AttackReady nor DefendRaise, so the ready handler's Update neither
        // feints nor defends, and the riposte runs on to release.
        IntendedAction = CombatAction.AttackHold;
    }

    public override bool CanStartNewAction
    {
        // Same 0.8 threshold at which Update starts checking for new actions.
        get { return Progress >= 0.8; }
    }
}
