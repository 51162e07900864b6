/*
 * Keeps an agent in its current stance and decides each update what comes next. Stamina drains in
 * proportion to the update time while holding. The intended action then chooses the next step:
 * going idle or readying an attack when nothing is intended, switching to the stance that matches
 * a new angle, raising a defense or shield, or handing any other intent to CheckForActions.
 * StartHolding is the entry point, called once a stance switch finishes.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class MainStanceHoldHandler : AbstractMainCombatActionHandler
    {
        public MainStanceHoldHandler(AbstractCombatSystem combatSystem) : base(combatSystem){}

        public override void Update(float time)
        {
            // The drain is the rate times the elapsed time, so a longer update drains
            // proportionally more.
            Stamina.DrainStaminaCheck(MainCombatSystem.HoldStanceStaminaDrain * time);

            if (IntendedAction == CombatAction.Null) //Idle
            {
                // With no intent, an offensive stance moves straight on to readying an attack; any
                // other stance returns to idle.
                if (Stance.IsOffensive)
                {
                    AttackReadyHandler.StartReadying();
                }
                else
                {
                    IdleHandler.SetIdle();
                }
            }
            else if (IntendedAction == CombatAction.AttackReady)
            {
                MainCombatAttackStance stance = CombatHelper.GetMoveByAngle<MainCombatAttackStance>(WeaponSystem.Attacks, IntendedAngle);
                // A switch starts only when the intended angle maps to a different stance; holding
                // the same direction keeps the current hold.
                if (Stance != stance)
                {
                    StanceSwitchHandler.StartChangeStance(stance);
                }
            }
            else if (IntendedAction == CombatAction.DefendRaise)
            {
                // What a right-mouse defense does depends on the weapon: switch to a defensive
                // stance, raise a shield, or neither.
                if(WeaponSystem.RightMouseMove == MainCombatMoveType.DefensiveStance)
                {
                    MainCombatDefendStance stance = (MainCombatDefendStance)CombatHelper.GetMoveByAngle<CombatMove>(WeaponSystem.RightMouseActions, IntendedAngle);
                    if (Stance != stance)
                    {
                        StanceSwitchHandler.StartChangeStance(stance);
                    }
                }
                else if(WeaponSystem.RightMouseMove == MainCombatMoveType.ShieldBlock)
                {
                    var handler = GetHandler<MainShieldBlockRaiseHandler>(CombatAction.ShieldBlockRaise);
                    handler.StartRaising();
                }
                else
                {
                    IdleHandler.SetIdle();
                    // The intent is cleared so a weapon with no usable defense does not retry the
                    // request on every update.
                    Combat.IntendedAction = CombatAction.Null;
                }
            }
            else
            {
                CheckForActions();
            }
        }
        public void StartHolding()
        {
            // Raises the stance-switched event before the hold animation starts on channel 1.
            BelroTo.Game.LogicCombat.CombatEvents.InvokeAgentStanceSwitched(Agent);

            Agent.PlayAction(1, Stance.HoldAction, AgentActionNetworkMode.All, 1f);

            Action = CombatAction.StanceHold;
            SetCollisions(true);
            SetSpeedModifier(0.9f);
        }

        /// <summary>
        /// Holding never blocks a new action.
        /// </summary>
        public override bool CanStartNewAction => true;
    }
}
