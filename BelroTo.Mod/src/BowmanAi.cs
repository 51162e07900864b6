/*
 * Steers a bow- or crossbow-armed bot for one frame: it turns the bot toward its target and
 * advances a small combat state machine. The static x, y and z, set through SetX, SetY and SetZ,
 * are shared by all instances and subtracted from every aim direction.
 */
using System;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    class BowmanAi
    {
        public Agent BotAgent { get; set; }
        public Agent TargetAgent { get; set; }
        public Transform BotsRallyPoint;

        private static float x, y, z;
        
        public static void SetX(float v)
        {
            x = v;
        }

        public static void SetY(float v)
        {
            y = v;
        }

        public static void SetZ(float v)
        {
            z = v;
        }

        

        /// <summary>
        /// Keeps a living bot holding DefendRaise as its intended action.
        /// </summary>
        public void UpdateIdleAction(float time)
        {
            if (BotAgent == null || BotAgent.IsDead)
            {
                return;
            }

            BotAgent.Get<HumanAgentData>().Combat.IntendedAction = CombatAction.DefendRaise;
        }
        
        public void UpdateAction(float time)
        {
            if (BotAgent == null || BotAgent.IsDead || TargetAgent == null || TargetAgent.IsDead)
            {
                return;
            }

            // Aims from bone 8 toward bone 1 of the target. Adding the current forward vector
            // shifts that look-at point before the shared x, y, z correction is applied.
            Transform transform = this.BotAgent.GetBonePosition(8);
            transform = transform.LookAt(this.TargetAgent.GetBonePosition(1).Translation + transform.Forward);
            this.BotAgent.LookDir = transform.Forward - new Vector3(x, y, z);

            // Closer than 0.1, the bot gets MoveBackward added to its existing flags.
            if ((TargetAgent.Position.Translation - BotAgent.Position.Translation).Length() < 0.1)
            {
                BotAgent.Get<HumanAgentData>().ControlFlags |= AgentControlFlags.MoveBackward;
            }

            UpdateCombatAction(time);
        }
        

        private void UpdateCombatAction(float time)
        {
            var actionProgress = BotAgent.GetActionProgress(CombatHelper.AttackChannel);
            // Null, Idle and Hurt restart with DefendRaise; a hold becomes ready; a release resets
            // to Null once progress reaches 1. Ready, return and the ranged states are left to
            // run, and any other action throws.
            switch (BotAgent.Get<HumanAgentData>().Combat.Action)
            {
                case CombatAction.Null:
                case CombatAction.Idle:
                case CombatAction.Hurt:
                    BotAgent.Get<HumanAgentData>().Combat.IntendedAction = CombatAction.DefendRaise;
                    break;
                case CombatAction.AttackRelease:
                    if (actionProgress >= 1.0f)
                    {
                        BotAgent.Get<HumanAgentData>().Combat.IntendedAction = CombatAction.Null;
                    }

                    break;
                case CombatAction.AttackHold:
                    BotAgent.Get<HumanAgentData>().Combat.IntendedAction = CombatAction.AttackReady;
                    break;
                case CombatAction.AttackReady:
                case CombatAction.AttackReturn:
                    break;
                case CombatAction.RangedNocking:
                    break;
                case CombatAction.RangedUnNocking:
                    break;
                case CombatAction.RangedNocked:
                    break;
                case CombatAction.RangedPulling:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


    }
}
