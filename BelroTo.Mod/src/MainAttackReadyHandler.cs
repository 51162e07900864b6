/*
 * Drives one agent's melee attack wind-up. StartReadying sets an attack stance, works out a play
 * speed from the stance's ready and switch actions, and plays the ready action on channel 1 as
 * AttackReady. Each tick, Update first honours a cancel. While the agent is not sprinting forward
 * it turns a new attack or defend intent into a feint, a stance switch, a parry or a shield raise.
 * Otherwise it resets the speed once at the midpoint and hands over to AttackReleaseHandler at
 * completion. UpdateVisualCombat repeats the midpoint and release steps from channel 1's own
 * progress, and ActionFinished marks that the midpoint step has already run.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Logging;

namespace BelroTo.Mod;

internal class MainAttackReadyHandler : AbstractMainCombatActionHandler
{
    private static EpicLogger Logger = new(typeof(MainAttackReadyHandler));
    private const float NominalDistance = 0.2f;
    private const float ChangingSpeed = 0.1f;

    public MainAttackReadyHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
    {
    }

    public override void Update(float time)
    {
        // A cancel beats every other intent. The flag is cleared here so the next tick does not
        // cancel again.
        if (Combat.CancelAttack)
        {
            IdleHandler.SetIdle();
            Combat.IntendedAction = CombatAction.Null;
            Combat.CancelAttack = false;
            return;
        }
        // Feints and defensive switches are only honoured when not sprinting forward. While
        // sprinting, the wind-up carries on toward release.
        if (Agent.Get<HumanAgentData>().MovementAction != MovementAction.SprintForward)
        {
            // A fresh attack intent during wind-up is a feint. It switches to the attack stance
            // nearest IntendedAngle and raises the feint event instead of releasing.
            if (IntendedAction == CombatAction.AttackReady)
            {
                var nextStance = CombatHelper.GetMoveByAngle<MainCombatAttackStance>(WeaponSystem.Attacks, IntendedAngle);
                StanceSwitchHandler.StartChangeStance(nextStance);
                BelroTo.Game.LogicCombat.CombatEvents.InvokeAgentFeinted(Agent);
                return;
            }

            // The weapon's configured right-mouse move decides what a defend intent becomes. Any
            // type other than the three checked below drops to idle and clears the intent.
            if (IntendedAction == CombatAction.DefendRaise)
            {
                if (WeaponSystem.RightMouseMove == MainCombatMoveType.DefensiveStance)
                {
                    var nextStance = (MainCombatDefendStance)CombatHelper.GetMoveByAngle(WeaponSystem.RightMouseActions, IntendedAngle);
                    StanceSwitchHandler.StartChangeStance(nextStance);
                    return;
                }

                if (WeaponSystem.RightMouseMove == MainCombatMoveType.Parry)
                {
                    var nextStance = (MainCombatParry)CombatHelper.GetMoveByAngle(WeaponSystem.RightMouseActions, IntendedAngle);
                    ParryHandler.StartParry(nextStance);
                    return;
                }

                if (WeaponSystem.RightMouseMove == MainCombatMoveType.ShieldBlock)
                {
                    GetHandler<MainShieldBlockRaiseHandler>(CombatAction.ShieldBlockRaise).StartRaising();
                    return;
                }

                IdleHandler.SetIdle();
                Combat.IntendedAction = CombatAction.Null;
                return;
            }
        }

        // Once per wind-up, at half progress, channel 1 is set back to the agent's base melee
        // attack speed, replacing the adjusted speed chosen when readying started.
        if (!ActionFinished && Progress >= 0.5f)
        {
            Agent.SetActionSpeed(1, CombatHelper.CalcMeleeAttackSpeed(Agent.Get<HumanAgentData>()));
            ActionFinished = true;
        }

        // This is checked after the midpoint step, so a tick that jumps past both thresholds
        // applies the speed reset and then starts the release.
        if (Progress >= 1f)
            AttackReleaseHandler.StartReleasing();
    }

    /// <summary>
    /// Readies the current Stance again. The cast throws if Stance is not a MainCombatAttackStance.
    /// </summary>
    public void StartReadying()
    {
        StartReadying((MainCombatAttackStance)Stance);
    }

    public void StartReadying(MainCombatAttackStance stance)
    {
        var duration = stance.ReadyAction.Duration;
        var data = Agent.Get<HumanAgentData>();
        WeaponPosition = CombatHelper.GetWeaponPosition(Agent);
        var baseAgentSpeed = CombatHelper.CalcMeleeAttackSpeed(data);

        // speed = base × ready / (ready + switchDuration / switchSpeed). For example, base 1,
        // ready 0.6, switch 0.4 and switch speed 2 give 0.6 / 0.8 = 0.75. The balance term is
        // weapon balance plus (melee skill − 1) × 3, so balance 10 at skill 3 gives 16.
        float speed = baseAgentSpeed * duration /
            (duration + stance.SwitchAction.Duration /
            MainStanceSwitchHandler.CalcSpeedOfSwitch(WeaponPosition, stance, 1000f, data.Inventory.MeleeWeapon.Balance + (data.CombatSkills[Common.Common.CombatSkills.Melee] - 1) * 3));
        StartReadying(stance, speed);
    }

    /// <summary>
    /// Stance must already be set, because it is cast and read here. Resetting ActionFinished lets
    /// the midpoint speed step in Update run again for this wind-up.
    /// </summary>
    private void StartReadying(float speed)
    {
        SetCollisions(false);
        Stamina.DrainStaminaCheck(MainCombatSystem.AttackReadyStaminaDrain, true);
        var stance = (MainCombatAttackStance)Stance;
        Agent.PlayAction(1, stance.ReadyAction, AgentActionNetworkMode.NetworkMode_AllExceptMe, speed);

        Agent.Get<HumanAgentData>().MovementVisual.TryToPlayLbAnimation(Agent, stance.ReadyLBAnimation, CombatHelper.CalcMeleeAttackSpeed(Agent.Get<HumanAgentData>()));
        Action = CombatAction.AttackReady;
        SetSpeedModifier(0.9f);
        ActionFinished = false;
        NextStance = null;
    }

    /// <summary>
    /// Entry point when the action changes over the network. It replays the lower-body animation at
    /// channel 1's current speed and clears ActionFinished so UpdateVisualCombat's midpoint step
    /// runs again.
    /// </summary>
    public override void OnActionChangedNetwork()
    {
        var stance = (MainCombatAttackStance)Stance;
        Agent.Get<HumanAgentData>().MovementVisual.TryToPlayLbAnimation(Agent, stance.ReadyLBAnimation, Agent.GetActionSpeed(1));
        ActionFinished = false;
    }

    public override void UpdateVisualCombat()
    {
        var progress = Agent.GetActionProgress(1);
        if (!ActionFinished && progress >= 0.5f)
        {
            var stance = (MainCombatAttackStance)Stance;
            var speedMultiplier = CombatHelper.CalcMeleeAttackSpeed(Agent.Get<HumanAgentData>());
            Agent.SetActionSpeed(1, speedMultiplier);
            // Channel 0 gets the same multiplier only when the stance has a ReadyLBAnimation,
            // keeping that animation in step with channel 1.
            if (stance.ReadyLBAnimation != null)
                Agent.SetActionSpeed(0, speedMultiplier);
            ActionFinished = true;
            return;
        }
        // At completion it plays the release at channel 1's current speed, switches Action to
        // AttackRelease and lets that handler start its own network-side state.
        if (progress >= 1f)
        {
            var stance = (MainCombatAttackStance)Stance;
            var speedMultiplier = Agent.GetActionSpeed(1);
            Agent.PlayAction(1, stance.ReleaseAction, AgentActionNetworkMode.NetworkMode_Me, speedMultiplier);
            Action = CombatAction.AttackRelease;
            GetHandler(Action).OnActionChangedNetwork();
        }
    }

    /// <summary>
    /// Stance is assigned before the speed overload runs because that overload reads Stance.
    /// </summary>
    private void StartReadying(MainCombatAttackStance stance, float speed)
    {
        Stance = stance;
        StartReadying(speed);
    }

    public override bool CanStartNewAction { get { return true; } }
}
