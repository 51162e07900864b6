/*
 * Drives one bot agent in a melee duel against TargetAgent, called every frame with the frame
 * time. UpdateAction counts down its timers, turns the bot toward the target or rally point, and
 * walks in while farther than 4 units. Inside that range it applies footwork and then either runs
 * the queued reaction or picks a new one in CombatAiAction. Reactions depend on both agents'
 * current combat actions and the CombatAiSettings mentality, and are often delayed through
 * _queuedAction plus _combatActionDelay. UpdateIdleAction is a separate loop that cycles random
 * attack stances without using the target.
 */
using System;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Logic.Commands;

namespace BelroTo.Mod {
    public class DuellingAi {
        public Agent BotAgent { get; set; }
        public Agent TargetAgent { get; set; }
        /// <summary>
        /// Sidestep, backstep or jump chosen by CombatAiMovement, held for _combatMovementTime
        /// seconds before it is rerolled.
        /// </summary>
        private AgentControlFlags _combatMovement;
        private float _combatMovementTime;
        private float _lastVoiceCommandTime;
        /// <summary>
        /// Transform.Identity means no rally point; any other value replaces the target's position
        /// as the look and approach goal.
        /// </summary>
        public Transform BotsRallyPoint = Transform.Identity;

        public CombatAiSettings CombatAiSettings { get; set; }

        /// <summary>
        /// Static, so every DuellingAi instance draws from the same generator.
        /// </summary>
        private static Random _random = new Random();

        public DuellingAi() {
        }

        /// <summary>
        /// Seconds before a new combat action may be chosen; while positive, UpdateAction returns
        /// before acting.
        /// </summary>
        private float _combatActionDelay;
        private float _combatActionWaitingTime;
        /// <summary>
        /// Reaction to run once the delay expires; each action method sets it back to null, except
        /// BlockTargetAttack, which can requeue itself.
        /// </summary>
        private Action _queuedAction;

        public void UpdateAction(float time) {
            // Useless bots do nothing at all, not even timer countdown.
            if (CombatAiSettings.Mentality == CombatAiSettings.CombatAiMentality.Useless)
                return;

            // Timers run before the validity check, so delays keep expiring while the bot or
            // target is missing or dead.
            ProcessTimers(time);

            if (BotAgent == null || !BotAgent.Valid || BotAgent.IsDead ||
                TargetAgent == null || TargetAgent.IsDead)
                return;

            var botPosition = BotAgent.Position;
            // When a rally point is set, the bot looks from its own position toward the rally
            // point instead of toward the target.
            if (BotsRallyPoint != Transform.Identity) {
                botPosition = BotAgent.Position;
            }

            var targetPosition = TargetAgent.Position.Translation;
            if (BotsRallyPoint != Transform.Identity) {
                targetPosition = BotsRallyPoint.Translation;
            }

            var lookTransform = botPosition.LookAt(targetPosition);

            BotAgent.LookDir = lookTransform.Forward;

            // Distance is taken to the rally point when one is set, so the 4-unit combat range
            // applies around that point.
            var distance = (targetPosition - BotAgent.Position.Translation).Length();

            // Example with footwork off: at distance 3 the flags are cleared and MoveForward is
            // added because 3 > 2; at 1.5 the bot stands still.
            if (distance < 4) {
                if (CombatAiSettings.FootworkEnabled) {
                    CombatAiMovement(distance);
                } else {
                    BotAgent.Get<HumanAgentData>().ControlFlags = AgentControlFlags.None;
                    if (distance > 2)
                    {
                        BotAgent.Get<HumanAgentData>().ControlFlags |= AgentControlFlags.MoveForward;
                    }
                }

                // A voice line needs more than 10 seconds of world time since the last one and a
                // random roll above 5.9 out of 6.
                if (CombatAiSettings.VoiceCommandsEnabled &&
                    World.Time - _lastVoiceCommandTime > 10 &&
                    _random.NextFloat(6.0f) > 5.9f)
                {
                    VoiceCommands.RandomVoiceCommand.SendToServer();
                    _lastVoiceCommandTime = (float) World.Time;
                }

                // During a post-block, post-attack or block-timing delay, movement still updates
                // but no combat action is chosen.
                if (_combatActionDelay > 0.0f)
                    return;

                if (_queuedAction != null)
                    _queuedAction();
                else
                    CombatAiAction(time);
            }
            else {
                // Out of range, every other flag is dropped and the bot only moves forward.
                BotAgent.Get<HumanAgentData>().ControlFlags = AgentControlFlags.None;
                BotAgent.Get<HumanAgentData>().ControlFlags |= AgentControlFlags.MoveForward;
            }
        }

        /// <summary>
        /// Each positive timer is reduced by the frame time; it may go slightly negative, which
        /// every check treats as expired.
        /// </summary>
        private void ProcessTimers(float time) {
            if (_combatActionDelay > 0.0f)
                _combatActionDelay -= time;
            if (_combatActionWaitingTime > 0.0f)
                _combatActionWaitingTime -= time;

            if (_combatMovementTime > 0.0f)
                _combatMovementTime -= time;
        }

        private int currentIdleAngle = 0;
        private float timeSinceActionChange = 0;
        private float nextActionChange = 0;
        private bool attackingThisAction = false;
        /// <summary>
        /// A stance lasts a uniform random time between MINIMUM_STANCE_TIME and MAX_STANCE_TIME
        /// seconds.
        /// </summary>
        private const float MAX_STANCE_TIME = 4;
        private const float ATTACK_PROBABILITY = 0.25f;
        private const float MINIMUM_STANCE_TIME = 1;

        private float lastAttackTime = 0;
        private const float MAX_TIME_SINCE_ATTACKED = 3;

        public void UpdateIdleAction(float time)
        {
            if (BotAgent == null || BotAgent.IsDead)
                return;

            timeSinceActionChange += time;
            lastAttackTime = (float) World.Time;

            // Subtracting the interval instead of zeroing keeps the overshoot, and
            // nextActionChange starts at 0, so the first call picks a stance immediately.
            if (timeSinceActionChange > nextActionChange)
            {
                timeSinceActionChange -= nextActionChange;
                currentIdleAngle = RandomNoThrustAngle();
                // True when the roll exceeds 0.25, so about three quarters of stances release an
                // attack and the rest only hold ready.
                attackingThisAction = _random.NextFloat(0.0f, 1.0f) > ATTACK_PROBABILITY;
                nextActionChange = _random.NextFloat(MINIMUM_STANCE_TIME, MAX_STANCE_TIME);
            }

            if (attackingThisAction)
                BotAgent.Get<HumanAgentData>().Combat.SetIntendedAction(CombatAction.AttackRelease, currentIdleAngle);
            else
                BotAgent.Get<HumanAgentData>().Combat.SetIntendedAction(CombatAction.AttackReady, currentIdleAngle);
        }

        /// <summary>
        /// Clears both the combat intent (angle -1) and all movement flags, and requires BotAgent
        /// to be set.
        /// </summary>
        public void SetToIdle()
        {
            BotAgent.Get<HumanAgentData>().Combat.SetIntendedAction(CombatAction.Idle, -1);
            BotAgent.Get<HumanAgentData>().ControlFlags = AgentControlFlags.None;
        }

        private void CombatAiMovement(float distance) {
            // A new footwork choice every 0.5 s: a roll below 0.3 goes right, below 0.6 left,
            // below 0.8 backward, below 0.9 jumps if Jumping is on, otherwise none; for example,
            // 0.85 with Jumping off gives None.
            if (_combatMovementTime <= 0.0f) {
                var randomFloat = _random.NextDouble();
                _combatMovement = randomFloat < 0.3f
                                      ? AgentControlFlags.MoveRight
                                      : randomFloat < 0.6f
                                            ? AgentControlFlags.MoveLeft
                                            : randomFloat < 0.8f
                                                  ? AgentControlFlags.MoveBackward
                                                  : randomFloat < 0.9f && CombatAiSettings.Jumping
                                                        ? AgentControlFlags.Jump
                                                        : AgentControlFlags.None;
                _combatMovementTime = 0.5f;
            }

            // Flags are rebuilt from scratch every frame, so last frame's movement never carries
            // over.
            BotAgent.Get<HumanAgentData>().ControlFlags = AgentControlFlags.None;

            if (!CombatAiSettings.FastMovementsEnabled)
            {
                BotAgent.Get<HumanAgentData>().ControlFlags |= AgentControlFlags.Walk;
            }

            // Spacing band of 1.2 to 1.6: closer backs off, farther walks forward at walk pace,
            // and inside the band the random footwork applies.
            if (distance < 1.2f) {
                BotAgent.Get<HumanAgentData>().ControlFlags |= AgentControlFlags.MoveBackward;
            } else if (distance > 1.6f) {
                BotAgent.Get<HumanAgentData>().ControlFlags |= AgentControlFlags.MoveForward;
                BotAgent.Get<HumanAgentData>().ControlFlags |= AgentControlFlags.Walk;
            } else {
                BotAgent.Get<HumanAgentData>().ControlFlags |= _combatMovement;
            }
        }

        /// <summary>
        /// The bot's own current action is checked first, then whether the target is attacking;
        /// probability checks multiply a per-second setting by frameTime, so they behave as rough
        /// rates per second.
        /// </summary>
        private void CombatAiAction(float frameTime) {
            if (CombatAiSettings.Mentality == CombatAiSettings.CombatAiMentality.Useless)
                return;

            var combat = BotAgent.Get<HumanAgentData>().Combat;
            var forwardAction = combat.SpecificCombat as MainAgentCombat;
            var targetCombat = TargetAgent.Get<HumanAgentData>().Combat;
            var targetForwardAction = targetCombat.SpecificCombat as MainAgentCombat;
            // Both agents need MainAgentCombat data, because stance and attack-move checks read
            // it.
            if (forwardAction == null || targetForwardAction == null)
                return;

            // After a block, the bot counterattacks only when its mentality ranks above Defensive
            // in the enum's order; otherwise it waits out the delay doing nothing.
            if (combat.Action == CombatAction.Block) {
                _queuedAction = CombatAiSettings.Mentality > CombatAiSettings.CombatAiMentality.Defensive
                                    ? AttackTarget
                                    : (Action) DoNothing;
                _combatActionDelay = RandomFloatRange(CombatAiSettings.MinDelayAfterBlock,
                                                      CombatAiSettings.MaxDelayAfterBlock);
            } else if (combat.Action == CombatAction.AttackImpact) {
                // After its own attack connects, the bot follows up only when its mentality ranks
                // above Normal.
                _queuedAction = CombatAiSettings.Mentality > CombatAiSettings.CombatAiMentality.Normal
                                    ? AttackTarget
                                    : (Action) DoNothing;
                _combatActionDelay = RandomFloatRange(CombatAiSettings.MinDelayAfterAttack,
                                                      CombatAiSettings.MaxDelayAfterAttack);
            } else if (combat.Action == CombatAction.StanceHold) {
                if (forwardAction.Stance.IsOffensive) {
                    _queuedAction = AttackTarget;
                } else if (CombatHelper.IsAttackingAction(targetCombat.Action)) {
                    BlockTargetAttack();
                }
            } else if (combat.Action == CombatAction.StanceSwitch) {
                if (forwardAction.NextStance.IsOffensive) {
                    // Clears any pending intent while the bot is moving into an offensive stance.
                    combat.IntendedAction = CombatAction.Null;
                } else if (CombatHelper.IsAttackingAction(targetCombat.Action)) {
                    BlockTargetAttack();
                }
            } else if (CombatHelper.IsAttackingAction(targetCombat.Action)) {
                if (CombatHelper.IsDefendingAction(combat.Action)) {
                    // A misaligned block is corrected at a rate of FixBlockExpected per second;
                    // for example, 2.0 at a 0.016 s frame gives about a 3.2% chance in that frame.
                    if (!AnglesDoesCorrespond() &&
                        _random.NextDouble() <
                        CombatAiSettings.FixBlockExpected * frameTime) {
                        BlockTargetAttack();
                    }
                } else if (CombatHelper.IsAttackingAction(combat.Action)) {
                    // The bot cancels into a block when its progress is below the target's plus
                    // modifier; for Normal, with the target at 0.5, a bot at 0.65 qualifies
                    // because 0.65 < 0.7.
                    float modifier;
                    switch (CombatAiSettings.Mentality) {
                        case CombatAiSettings.CombatAiMentality.Pacifist:
                            modifier = 1.0f;
                            break;
                        case CombatAiSettings.CombatAiMentality.Defensive:
                            modifier = 0.5f;
                            break;
                        case CombatAiSettings.CombatAiMentality.Normal:
                            modifier = 0.2f;
                            break;
                        case CombatAiSettings.CombatAiMentality.Attacking:
                            modifier = -0.1f;
                            break;
                        case CombatAiSettings.CombatAiMentality.Berserk:
                            modifier = -0.5f;
                            break;
                        default:
                            // Useless returns earlier, so only values outside the listed cases
                            // reach this throw.
                            throw new Exception("Wrong combat mentality");
                    }

                    if (targetCombat.Action == CombatAction.AttackRelease &&
                        BotAgent.GetActionProgress(1) < TargetAgent.GetActionProgress(1) + modifier &&
                        _random.NextDouble() <
                        CombatAiSettings.CancelDangerousAttackExpected * frameTime) {
                        BlockTargetAttack();
                    }
                } else {
                    // When the bot is idle and the target attacks, a Berserk bot, or one that has
                    // not attacked for over 3 seconds, attacks. Otherwise it blocks after a random
                    // MinTimeToBlock to MaxTimeToBlock delay.
                    if (CombatAiSettings.Mentality == CombatAiSettings.CombatAiMentality.Berserk ||
                        (float) World.Time - lastAttackTime > MAX_TIME_SINCE_ATTACKED) {
                        AttackTarget();
                    } else {
                        _queuedAction = BlockTargetAttack;
                        _combatActionDelay = RandomFloatRange(CombatAiSettings.MinTimeToBlock,
                                                              CombatAiSettings.MaxTimeToBlock);
                    }
                }
            } else {
                // When neither side is attacking, mentalities below Defensive stay passive.
                if (CombatAiSettings.Mentality < CombatAiSettings.CombatAiMentality.Defensive)
                    return;

                if (!CombatHelper.IsAttackingAction(combat.Action)) {
                    AttackTarget();
                } else if (IsFeintNeeded() && _random.NextDouble() < CombatAiSettings.FeintsExpected * frameTime) {
                    AttackTarget();
                }
            }
        }

        private bool AnglesDoesCorrespond() {
            // An unarmed target never counts as lined up.
            if (TargetAgent.Get<HumanAgentData>().Combat.CombatType.Equals(WeaponType.Unarmed)) {
                return false;
            }

            var botAngle = BotAgent.Get<HumanAgentData>().Combat.Angle;
            // The target's angle is mirrored before comparing; for example, a target at 90 maps to
            // 270, and angles within 45 degrees of that correspond.
            var targetAngle = (360 - TargetAgent.Get<HumanAgentData>().Combat.Angle)%360;
            var angleDif = CombatHelper.GetAngleDifference(botAngle, targetAngle);
            return angleDif < 45;
        }

        private bool IsFeintNeeded() {
            return
                TargetAgent.Get<HumanAgentData>().Combat.SpecificCombat.GetAttackMove != null &&
                AnglesDoesCorrespond();
        }

        private void BlockTargetAttack() {
            if (!CombatHelper.IsAttackingAction(TargetAgent.Get<HumanAgentData>().Combat.Action)) {
                _queuedAction = null;
                return;
            }
            // If the bot is mid-stance with an attack move, it first readies at its current angle
            // and requeues this method, so the real block is chosen on a later update.
            if (BotAgent.Get<HumanAgentData>().Combat.Action == CombatAction.StanceSwitch ||
                BotAgent.Get<HumanAgentData>().Combat.Action == CombatAction.StanceHold) {
                if (BotAgent.Get<HumanAgentData>().Combat.SpecificCombat.GetAttackMove != null) {
                    var attackAngle = BotAgent.Get<HumanAgentData>().Combat.Angle;
                    BotAgent.Get<HumanAgentData>().Combat.IntendedAction = CombatAction.AttackReady;
                    BotAgent.Get<HumanAgentData>().Combat.IntendedAngle = attackAngle;
                    _queuedAction = BlockTargetAttack;
                    return;
                }
            }

            var enemyAngle = TargetAgent.Get<HumanAgentData>().Combat.Angle;
            // The block is the target's angle mirrored plus a random offset from
            // -BlockMaxDeviation up to just below BlockMaxDeviation; for example, enemy 30 with
            // offset 10 gives 340.
            var blockAngle = (360 - enemyAngle + _random.Next(-CombatAiSettings.BlockMaxDeviation, CombatAiSettings.BlockMaxDeviation)) % 360;
            BotAgent.Get<HumanAgentData>().Combat.IntendedAction = CombatAction.AttackReady;
            BotAgent.Get<HumanAgentData>().Combat.IntendedAngle = blockAngle;
            _queuedAction = null;
        }

        private void AttackTarget() {
            BotAgent.Get<HumanAgentData>().Combat.IntendedAction = CombatAction.AttackReady;
            BotAgent.Get<HumanAgentData>().Combat.IntendedAngle = RandomNoThrustAngle();
            // This timestamp feeds the 3-second MAX_TIME_SINCE_ATTACKED check in CombatAiAction.
            lastAttackTime = (float) World.Time;
            _queuedAction = null;
        }

        private void DoNothing() {
            _queuedAction = null;
        }

        private int RandomNoThrustAngle() {
            // Random.Next excludes the upper bound, so results run from 0 to 358.
            return _random.Next(0, 359);
        }

        private float RandomFloatRange(float min, float max) {
            // Equal bounds return min directly; otherwise the result is uniform from min up to
            // max, for example 0.2 and 0.6 with a roll of 0.5 give 0.4.
            if (min == max)
                return min;
            return (float) _random.NextDouble()*(max - min) + min;
        }
    }
}
