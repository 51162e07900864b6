/*
 * Drives a bot in the hold-stance tutorial fight. Each update it faces its target and chases it
 * when out of melee reach; otherwise it moves its combat action on according to the action in
 * progress. Two values survive between updates: a countdown that runs only while the target is
 * close, looking at the bot and blocking properly, and the last attack angle. OnStart seeds both
 * before any update.
 */
using BelroTo.Mod;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    class BotState_TutoHoldStance : BotStateCombat
    {
        public static readonly float DELAY_BEFORE_ATTACK = 0.3f;

        float _TimeBeforeAttack;
        /// <summary>
        /// Angle in degrees of the last attack readied, always a multiple of 45, kept so the next
        /// pick can differ from it.
        /// </summary>
        int _AttackAngle;

        bool ShouldAttack() { return (_TimeBeforeAttack <= 0.0f); }

        public override void OnStart(HSM hsm, HSMState parent)
        {
            _TimeBeforeAttack = DELAY_BEFORE_ATTACK;
            // 180 is itself a possible pick, so the first attack after OnStart never comes from
            // 180 degrees.
            _AttackAngle = 180;
        }

        public override HSMTransition OnUpdate(HSM hsm, float deltaTime, HSMState activeChildState)
        {
            Bot bot = GetBot<Bot>(hsm);
            if (bot.Agent.IsAlive && (bot.TargetAgent != null))
            {
                // Look at target
                Vector3 toTarget = bot.TargetAgent.Position.Translation - bot.Position;
                // Height is dropped so the look direction and both distance checks work only in
                // the horizontal plane.
                toTarget.Z = 0.0f;
                bot.Agent.LookDir = toTarget;

                float distToTarget = toTarget.Length();
                toTarget /= distToTarget;

                Vector3 botTargetDiff = bot.TargetAgent.Position.Translation - bot.Position;

                botTargetDiff.Z = 0.0f;
                float distSqrToTarget = botTargetDiff.LengthSqr();
                // Reach is weapon length plus 1.5, compared squared to avoid a square root. A
                // weapon of length 1 gives 2.5, so chasing starts beyond a squared distance of
                // 6.25.
                float meleeRange = bot.HumanAgentData.Inventory.MeleeWeapon.EffectiveLength + 1.5f;
                // Move towards target if too far away
                if (distSqrToTarget > meleeRange * meleeRange)
                {
                    bot.TargetLocation = GetPositionOnGround(bot.TargetAgent.Position.Translation);
                    return HSM.Transition_RunChild<BotState_MoveToTargetLocation>(activeChildState);
                }

                Vector3 targetLook = bot.TargetAgent.LookDir; 
                targetLook.Z = 0.0f;
                targetLook = targetLook.Normalize();
                // Angle between where the target looks and the direction from target to bot. 0
                // means looking straight at the bot, and anything under 45 counts as facing it.
                float reticleAngle = Mathf.Acos(targetLook.Dot(-toTarget)) * MathHelper.RadToDeg;
                float inRange = 3.0f;
                bool targetReticleTowardsBot = reticleAngle < 45.0f;
                // If target is close enough, reticle towards bot and blocking properly, count down to the attack
                if (distToTarget < inRange && targetReticleTowardsBot && IsTargetBlockingProperly(bot))
                {
                    _TimeBeforeAttack -= deltaTime;
                }
                else
                {
                    // Any update where a condition fails restores the full delay, so the 0.3
                    // seconds must pass without a break.
                    _TimeBeforeAttack = DELAY_BEFORE_ATTACK;
                }

                if (bot.HumanAgentData.Combat.Action == CombatAction.StanceHold)
                {
                    if (ShouldAttack())
                    {
                        bot.HumanAgentData.Combat.SetIntendedAction(CombatAction.Null);
                    }
                }
                else if (bot.HumanAgentData.Combat.Action == CombatAction.Idle)
                {
                    int attackAngle;
                    do
                    {
                        // Eight directions, 0 to 315 in steps of 45. The loop redraws until the
                        // angle differs from the previous attack.
                        attackAngle = Bot.Random.Next(8) * 45;
                    }
                    while (attackAngle == _AttackAngle);
                    _AttackAngle = attackAngle;

                    bot.HumanAgentData.Combat.SetIntendedAction(CombatAction.AttackReady, _AttackAngle);
                }
                else if (bot.HumanAgentData.Combat.Action == CombatAction.StanceSwitch)
                {
                    CombatAction nextStanceAction = CombatAction.Null;
                    if (ShouldAttack())
                    {
                        nextStanceAction = CombatAction.AttackReady;
                    }
                    bot.HumanAgentData.Combat.SetIntendedAction(nextStanceAction);
                }
                else if (bot.HumanAgentData.Combat.Action == CombatAction.AttackReturn)
                {
                    // Restarting the countdown here means every attack needs a fresh, unbroken 0.3
                    // seconds of the target blocking properly.
                    _TimeBeforeAttack = DELAY_BEFORE_ATTACK;
                    bot.HumanAgentData.Combat.SetIntendedAction(CombatAction.Null);
                }
            }

            return HSM.Transition_Continue();
        }

        public override void OnStop(HSM hsm)
        {
            Bot bot = GetBot<Bot>(hsm);
            if ((bot != null) && bot.Agent.IsAlive)
            {
                bot.HumanAgentData.Combat.SetIntendedAction(CombatAction.Null);
            }
        }
    }
}
