/*
 * Moves the weapon from one stance to another. StartChangeStance plays the target's switch
 * animation at a speed computed from how far and how much the weapon must turn, the weapon's
 * balance and stamina, and records the target in NextStance. Update watches the animation: at full
 * progress FinishStanceChange makes NextStance the current stance and starts holding. Before that,
 * a dropped intent goes on to readying or idle, and from 45% progress a new intended angle can
 * retarget the switch.
 */
using BelroTo.Sdk.Internals;
using System;

namespace BelroTo.Mod
{
    internal class MainStanceSwitchHandler : AbstractMainCombatActionHandler
    {
        public const float SwitchDuration = 0.5f;

        public const float SpeedMultiplier = 1.0f;
        /// <summary>
        /// Numerator of the angle-based speed: a larger value makes turning switches faster.
        /// </summary>
        public const float SpeedRotationMultiplier = 3.5f;

        public MainStanceSwitchHandler(AbstractCombatSystem combatSystem) : base(combatSystem) { }

        public override void Update(float time)
        {
            if (Progress >= 1f)
            {
                FinishStanceChange(NextStance);

                // The hold handler runs in this same update, so an intent change is acted on
                // without waiting a frame.
                HoldHandler.Update(time);
            }
            else if(IntendedAction == CombatAction.Null)
            {
                // Releasing the input mid-switch readies an attack aimed at the target stance when
                // that stance is offensive, otherwise goes idle.
                if (NextStance.IsOffensive)
                {
                    AttackReadyHandler.StartReadying((MainCombatAttackStance)NextStance);
                }
                else
                {
                    IdleHandler.SetIdle();
                }
            }
            else if(IntendedAction == CombatAction.DefendRaise && WeaponSystem.RightMouseMove != MainCombatMoveType.DefensiveStance)
            {
                IdleHandler.SetIdle();
                Combat.IntendedAction = CombatAction.Null;
            }
            else if(Progress >= 0.45f)
            {
                if (IntendedAction == CombatAction.DefendRaise && WeaponSystem.RightMouseMove == MainCombatMoveType.DefensiveStance)
                {
                    MainCombatDefendStance defenseMove = (MainCombatDefendStance)CombatHelper.GetMoveByAngle<CombatMove>(WeaponSystem.RightMouseActions, IntendedAngle);
                    if (defenseMove != NextStance)
                    {
                        StartChangeStance(defenseMove);
                    }
                }
                else if(IntendedAction == CombatAction.AttackReady)
                {
                    MainCombatAttackStance nextStance = CombatHelper.GetMoveByAngle<MainCombatAttackStance>(WeaponSystem.Attacks, IntendedAngle);
                    if (nextStance != NextStance)
                    {
                        StartChangeStance(nextStance);
                    }
                }
                else
                {
                    CheckForActions();
                }
            }
        }
        public bool StartChangeStance(MainCombatStance stance)
        {
            // The weapon position is sampled from the current pose, so retargeting mid-switch
            // measures from where the weapon actually is.
            WeaponPosition = CombatHelper.GetWeaponPosition(Agent);

            // Retargeting to the stance already being switched to throws; both Update callers
            // compare with NextStance before calling.
            if (NextStance == stance && Action == CombatAction.StanceSwitch)
                throw new Exception("Tried to switch to same stance");

            SetCollisions(true);

            var data = AgentExtension.Get<HumanAgentData>(Agent);
            // Example: a weapon balance of 50 with the first combat skill at 5 gives 50 + 4 × 3 =
            // 62.
            var balance = data.Inventory.MeleeWeapon.Balance
                          + (data.CombatSkills[0] - 1) * 3;
            var speed = CalcSpeedOfSwitch(WeaponPosition, stance, 2, balance) * CombatHelper.CalculateStaminaSpeedMultiplier(data, .9f);
            SuperKludge.PlayAgentAction(Agent, 1, stance.SwitchAction, 0, speed);
            Stamina.DrainStaminaCheck(MainCombatSystem.StanceSwitchStaminaDrain);

            // NextStance is only set after the check above and after the speed is computed from
            // the old weapon position.
            NextStance = stance;
            Action = CombatAction.StanceSwitch;
            SetSpeedModifier(0.9f);

            return true;
        }
        public void FinishStanceChange(MainCombatStance stance)
        {
            Stance = stance;
            NextStance = null;
            Combat.InputPosition = stance.InputPosition;

            WeaponPosition = stance.Position;

            HoldHandler.StartHolding();
        }
        /// <summary>
        /// Speed is limited by the slower of distance and rotation, scaled by balance and capped at
        /// maxSpeed. Example: distance 1 gives 1, an angle difference of 3.5 gives 3.5 / 3.5 = 1,
        /// balance 75 gives a factor of 1 + 25 / 250 = 1.1, so the result is min(2, 1.1) = 1.1.
        /// </summary>
        public static float CalcSpeedOfSwitch(Transform weaponPosition, MainCombatStance newStance, float maxSpeed, float balance)
        {
            var distance = weaponPosition.Translation.GetDistance(newStance.Position.Translation);
            // The rotation used is the larger of the forward difference and half the up
            // difference.
            var angleDiff = Math.Max(weaponPosition.Forward.GetAngleDifference(newStance.Position.Forward),
                            weaponPosition.Up.GetAngleDifference(newStance.Position.Up) / 2);

            // Near-zero distance or angle would make 1 / x very large, so below these thresholds
            // maxSpeed is used instead.
            float distSpeed = distance > 0.01f ? 1 / distance : maxSpeed;
            float angleSpeed = angleDiff > 0.1f ? SpeedRotationMultiplier / angleDiff : maxSpeed;

            // A balance of 50 leaves the speed unchanged; lower balance slows the switch and
            // higher balance speeds it up.
            float balanceFactor = 1 + (balance - 50) / 250;
            return Math.Min(maxSpeed, balanceFactor*Math.Min(distSpeed, angleSpeed));
        }

        public override bool CanStartNewAction => true;
    }
}
