/*
 * Drives an agent's lower-body visuals from frame-to-frame motion. Update derives planar speed,
 * heading and turn rate from the position and facing saved in HumanAgentData, detects landing,
 * applies fall damage on the server, asks MovementRules for a movement action and plays or retimes
 * its animation on the movement channel. A special animation started here suspends that choice
 * until it finishes or the movement action changes. UpdateBending eases per-bone custom rotations
 * toward the weapon combat's look-dependent targets at a capped angular rate. It uses either local
 * transforms or parent rotations, and eases the unused kind back to identity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Melee;
using BelroTo.Common;
using BelroTo.Common.Common;

namespace BelroTo.Mod
{
    internal class AgentMovementsVisual
    {
        /// <summary>
        /// Left and right mirrors, and turning variants, share the speed of their straight
        /// counterpart.
        /// </summary>
        public static Dictionary<MovementAction, float> NominalSpeeds = new Dictionary<MovementAction, float>
        {
            { MovementAction.SprintForward, NominalSprintSpeed },
            { MovementAction.WalkForward, NominalWalkingForwardSpeed },
            { MovementAction.WalkForwardTurn, NominalWalkingForwardSpeed },
            { MovementAction.RunForward, NominalRunningForwardSpeed },
            { MovementAction.RunForwardTurn, NominalRunningForwardSpeed },
            { MovementAction.WalkRight, NominalWalkingSidewaysSpeed },
            { MovementAction.WalkLeft, NominalWalkingSidewaysSpeed },
            { MovementAction.WalkForwardLeft, NominalWalkingDiagonalForwardSpeed },
            { MovementAction.WalkForwardRight, NominalWalkingDiagonalForwardSpeed },
            { MovementAction.RunForwardLeft, NominalRunningDiagonalForwardSpeed },
            { MovementAction.RunForwardRight, NominalRunningDiagonalForwardSpeed },
            { MovementAction.WalkBackwardLeft, NominalWalkingDiagonalBackwardSpeed },
            { MovementAction.WalkBackwardRight, NominalWalkingDiagonalBackwardSpeed },
            { MovementAction.WalkBackward, NominalWalkingBackwardSpeed },
            { MovementAction.RunRight, NominalRunningSidewaysSpeed },
            { MovementAction.RunLeft, NominalRunningSidewaysSpeed },
            { MovementAction.RunBackwardRight, NominalRunningDiagonalBackwardSpeed },
            { MovementAction.RunBackwardLeft, NominalRunningDiagonalBackwardSpeed },
        };

        #region Animation speeds

        // All speeds are in a constant moment, left foot stomps when right crosses the left one.
        public const float BendingSpeed = 4f;

        /// <summary>
        /// Walking forward speed in m/s for nominal quality,
        /// </summary>
        public const float NominalWalkingForwardSpeed = 2.2f;
        /// <summary>
        /// Sprint and run forward share the same nominal 3.4 m/s.
        /// </summary>
        public const float NominalRunningForwardSpeed = 3.4f;
        public const float NominalSprintSpeed = 3.4f;
        public const float NominalWalkingBackwardSpeed = 1.5f;
        public const float NominalWalkingDiagonalForwardSpeed = 1.2f;
        public const float NominalRunningDiagonalForwardSpeed = 2.9f;
        public const float NominalWalkingDiagonalBackwardSpeed = 1.3f;
        public const float NominalRunningDiagonalBackwardSpeed = 2.8f;
        public const float NominalWalkingSidewaysSpeed = 1.5f;
        public const float NominalRunningSidewaysSpeed = 2.9f;

        #endregion

        /// <summary>
        /// World.Time of the last bending warning, used to limit that message to one per 5 seconds.
        /// </summary>
        private double last_bone_message;


        /// <summary>
        /// While true, Update skips movement animation changes. It clears the flag when the
        /// movement channel action reaches full progress or the chosen movement action differs from
        /// SpecialAnimationState.
        /// </summary>
        public bool IsPlayingSpecialAnimation;
        public MovementAction SpecialAnimationState;

        /// <summary>
        /// Every Bones value except Body and TOTAL_NBONES, as ints, computed once per instance;
        /// these are the bones UpdateBending walks.
        /// </summary>
        private List<int> _allBones = Enum.GetValues(typeof(Bones))
                .Cast<Bones>()
                .Except(new Bones[] { Bones.Body, Bones.TOTAL_NBONES })
                .Cast<int>()
                .ToList();

        /// <summary>
        /// time is the interval since the previous call and must be positive, since it divides the
        /// position delta to give a velocity.
        /// </summary>
        public void Update(Agent agent, float time)
        {
            // Returns before touching any saved state when no weapon-specific combat is set.
            if (agent.Get<HumanAgentData>()?.Combat?.SpecificCombat == null)
                return;

            // SavedPosition is only refreshed while on the ground, so during a jump or fall the
            // delta spans the whole airborne drop; the fall damage below relies on this.
            Vector3 position_delta = agent.Position.Translation - agent.Get<HumanAgentData>().SavedPosition;
            Vector3 speed = position_delta / time;

            Vector3 localSpeed = agent.Position.Rotation.Local(speed);
            // Taking absolute values leaves the length unchanged, so walkSpeed is simply the
            // planar speed; the heading below uses the signed localSpeed.
            Vector2 localMovementSpeed = new Vector2(Math.Abs(localSpeed.X), Math.Abs(localSpeed.Y));

            float walkSpeed = localMovementSpeed.Length(); //That's the absolute value and movement speed of agent in 2D-space
            
            var aData = agent.Get<HumanAgentData>();
            MovementAction prev_movement_action = aData.MovementAction;
            MovementAction new_movement_action = MovementAction.Stand;

            Vector3 prevForward = agent.Get<HumanAgentData>().Forward;
            Vector3 forward = agent.Position.Forward;

            // Turn since the last update in degrees, in the XY plane, passed to the movement
            // rules.
            float angularDelta = GeomHelper.Get2DAngleDifferenceInDegrees(prevForward.XY, forward.XY);

            agent.Get<HumanAgentData>().Forward = agent.Position.Forward;

            if (agent.IsOnGround)
                agent.Get<HumanAgentData>().SavedPosition = agent.Position.Translation;

            // True only on the first grounded update after being airborne. Damage is (drop − 4) ×
            // 6, truncated and capped at 130. A 10 m drop gives 36, a 4 m drop or less gives no
            // damage, and 30 m gives 156, capped to 130.
            bool landed = agent.IsOnGround && !agent.Get<HumanAgentData>().WasOnGround;
            int fall_damage = landed ? (int)Math.Min((-position_delta.Z - 4) * 6, 130) : 0;

            // The non-short-circuit & evaluates both operands; the landing callback fires on any
            // instance that is not a dedicated server.
            if (!global::BelroTo.Sdk.Internals.Game.IsDedicatedServer & landed)
                agent.Get<HumanAgentData>().AgentLanded?.Invoke();

            // Fall damage
            if (global::BelroTo.Sdk.Internals.Network.Network.IsServer && agent.Get<HumanAgentData>().CorrectSpeedValues && fall_damage > 0)
            {
                // Damage at or above current health queues a death result with a fall death
                // animation; anything less queues a body hit with a hurt animation.
                if (fall_damage >= agent.Get<HumanAgentData>().Health)
                {
                    var fallDieAnim = HitAnimations.Instance.GetFallDeathAnimation(agent, fall_damage);
                    BelroTo.Game.LogicCombat.AddHitResult(agent.Get<HumanAgentData>(), new ReceivedDeathHitResult(agent.Get<HumanAgentData>(), fallDieAnim));
                }
                else
                {
                    AgentAction fallHurtAnim = HitAnimations.Instance.GetFallHurtAnimation(agent, fall_damage);
                    BelroTo.Game.LogicCombat.AddHitResult(agent.Get<HumanAgentData>(), new ReceivedBodyHitMeleeResult(agent.Get<HumanAgentData>(), fall_damage, fallHurtAnim));
                }
                    

                // The agent is both attacker and victim. The killed flag is computed before health
                // is reduced.
                BelroTo.Game.AgentHit(agent, agent, fall_damage, fall_damage >= agent.Get<HumanAgentData>().Health);

                agent.Get<HumanAgentData>().Health -= fall_damage;
                // Broadcasts the already reduced health to initialized clients other than the
                // server.
                CombatNetworkMessages.SetAgentHealth.SendToInitializedClientsExcludeServer(
                    agent.Id,
                    agent.Get<HumanAgentData>().Health);
            }

            // The first update after CorrectSpeedValues is cleared only primes Forward and
            // SavedPosition, then returns. Because the fall damage check also requires the flag, a
            // landing in that update causes no damage.
            if (!agent.Get<HumanAgentData>().CorrectSpeedValues)
            {
                agent.Get<HumanAgentData>().CorrectSpeedValues = true;
                return;
            }

            // Heading in degrees measured from local Y, normalized to [0, 360); for example, −90
            // becomes 270. It is 0 when nearly standing still (below 0.1 m/s).
            float facingDirection = walkSpeed > 0.1f ? Mathf.Degrees(GeomHelper.Get2DAngleFromY(localSpeed.XY)) : 0;
            if (facingDirection < 0)
                facingDirection += 360;

            new_movement_action = MovementRules.Instance.GetNewMovementAction(agent, walkSpeed, angularDelta, facingDirection, prev_movement_action);

            if (IsPlayingSpecialAnimation)
            {
                if (agent.GetActionProgress(CombatHelper.MovementChannel) >= 1f || new_movement_action != SpecialAnimationState)
                    IsPlayingSpecialAnimation = false;
                else
                    return;
            }

            // MovementAction is stored even when the combat has no animation for it, so the next
            // update compares against this action.
            AgentAction animation = agent.Get<HumanAgentData>().Combat.SpecificCombat.GetMovementAnim(new_movement_action);

            agent.Get<HumanAgentData>().MovementAction = new_movement_action;

            if (animation == null)
                return;

            string speedEntry = animation.GetMetadata("speed");

            // Calc animation speed
            float animSpeed = string.IsNullOrWhiteSpace(speedEntry) ? 1f : Mathf.Clamp(walkSpeed / float.Parse(speedEntry, System.Globalization.CultureInfo.InvariantCulture), 0.9f, 1.1f);

            // When the same animation is already playing, only its rate changes, so it does not
            // restart.
            if (animation == agent.GetAction(CombatHelper.MovementChannel))
            {
                agent.SetActionSpeed(CombatHelper.MovementChannel, animSpeed);
                return;
            }

            // Movement changed. Check if new animation different then current.
            if (new_movement_action.AreActionsCompatible(prev_movement_action) && agent.GetAction(CombatHelper.MovementChannel) != null)
            {
                float progress = agent.GetActionProgress(CombatHelper.MovementChannel);
                agent.PlayAction(CombatHelper.MovementChannel, animation, AgentActionNetworkMode.UseSmallest, animSpeed, progress: progress);
            }
            else
            {
                agent.PlayAction(CombatHelper.MovementChannel, animation, AgentActionNetworkMode.UseSmallest, animSpeed, progress: 0f);
            }


        }

        /// <summary>
        /// Sets the flag but leaves SpecialAnimationState as it was; Update compares the new
        /// movement action against that stored value.
        /// </summary>
        public void PlaySpecialAnimation(Agent agent, AgentAction action, float speed = 1f)
        {
            IsPlayingSpecialAnimation = true;
            agent.PlayAction(CombatHelper.MovementChannel, action, speed: speed);
        }

        /// <summary>
        /// Plays the entry for the agent's current movement action, if there is one, and records
        /// that action. Update then lets it run until it ends or the movement action changes. A
        /// null dictionary or missing key does nothing.
        /// </summary>
        public void TryToPlayLbAnimation(Agent agent, Dictionary<MovementAction, AgentAction> dict, float speed = 1f)
        {
            if (dict == null)
                return;

            MovementAction action = agent.Get<HumanAgentData>().MovementAction;
            AgentAction playAction;
            if (dict.TryGetValue(action, out playAction))
            {
                IsPlayingSpecialAnimation = true;
                SpecialAnimationState = action;
                agent.PlayAction(CombatHelper.MovementChannel, playAction, speed: speed);
            }
        }

        public void UpdateBending(Agent agent, float time)
        {
            Animator animator = agent.Entity.Animator;
            var aData = agent.Get<HumanAgentData>();

            AbstractWeaponSpecificCombat currCombat = aData.Combat.SpecificCombat;

            if (currCombat == null)
                return;

            // Maximum rotation per call in radians: 4 rad/s × time, so 0.05 s allows 0.2 rad.
            // LinearTurning makes the step unlimited, so bones snap straight to their targets.
            float angleDelta = currCombat.LinearTurning ? float.MaxValue : BendingSpeed * time;
            // Pitch in radians from the vertical look component, doubled and clamped to [−1, 1].
            // LookDir.Z 0.25 gives about 0.51; anything above about 0.48 saturates at 1.
            float lookAngle = (float)Math.Asin(agent.LookDir.Z);
            lookAngle *= 2f;
            lookAngle = MathHelper.Clamp(lookAngle, -1f, 1f);
            
            // In local mode, targets are applied as custom bone transforms tracked in
            // BoneLocalValues. Afterwards, leftover parent rotations in BoneGlobalValues are eased
            // back to identity.
            if (aData.Combat.SpecificCombat.UseLocalBendingRotations)
            {
                foreach (int bone in _allBones)
                {
                    Quaternion targetBoneRotation = aData.Combat.SpecificCombat.GetTargetBoneRotation(bone, lookAngle);
                    // An identity target means the bone is not driven. A bone that still has a
                    // stored rotation is eased back toward identity and forgotten once within one
                    // step.
                    if (targetBoneRotation != Quaternion.Identity)
                    {
                        Quaternion oldRotation;
                        if(!aData.BoneLocalValues.TryGetValue(bone, out oldRotation))
                            oldRotation = Quaternion.Identity;

                        float angle = GeomHelper.GetAngleBetweenQuaternionsRadians(targetBoneRotation, oldRotation);

                        Quaternion newRotation;
                        // Snaps when the remaining angle is under one step. Otherwise it blends by
                        // step ÷ angle, so with 0.8 rad left and a 0.2 rad step, t is 0.25.
                        if (angle < angleDelta)
                        {
                            newRotation = targetBoneRotation;
                        }
                        else
                        {
                            newRotation = oldRotation.NLerp(targetBoneRotation, angleDelta / angle);
                        }

                        // The computed rotation is stored before the sanity check, so only the
                        // applied transform falls back to identity.
                        aData.BoneLocalValues[bone] = newRotation;
                        if (!new Transform(newRotation).IsSane)
                        {
                            newRotation = Quaternion.Identity;
                            if (World.Time - last_bone_message > 5)
                            {
                                last_bone_message = World.Time;
                                global::BelroTo.Sdk.Internals.Game.Message("Bending issue for: " + (agent.Get<HumanAgentData>().Agent.Player != null ? "player" : "bot"), GuiColor.Orange.Value);
                            }
                        }
                        animator.SetBoneCustomTransform(bone, new Transform(newRotation));
                    }
                    else if (aData.BoneLocalValues.ContainsKey(bone))
                    {
                        Quaternion oldRotation = aData.BoneLocalValues[bone];
                        float angle = GeomHelper.GetAngleBetweenQuaternionsRadians(oldRotation, Quaternion.Identity);
                        Quaternion newRotation;
                        if (angle < angleDelta)
                        {
                            newRotation = Quaternion.Identity;
                            aData.BoneLocalValues.Remove(bone);
                        }
                        else
                        {
                            newRotation = oldRotation.NLerp(Quaternion.Identity, angleDelta / angle);
                            aData.BoneLocalValues[bone] = newRotation;
                        }
                        
                        animator.SetBoneCustomTransform(bone, new Transform(newRotation));
                    }
                }

                // Parent rotations left over from the other mode shrink toward identity each call
                // and are removed once within one step.
                if (aData.BoneGlobalValues.Count > 0)
                {
                    foreach (int bone in _allBones)
                    {
                        Quaternion oldRotation;
                        if (aData.BoneGlobalValues.TryGetValue(bone, out oldRotation))
                        {
                            float angle = GeomHelper.GetAngleBetweenQuaternionsRadians(oldRotation, Quaternion.Identity);
                            Quaternion newRotation;
                            if (angle < angleDelta)
                            {
                                newRotation = Quaternion.Identity;
                                aData.BoneGlobalValues.Remove(bone);
                            }
                            else
                            {
                                newRotation = oldRotation.NLerp(Quaternion.Identity, angleDelta / angle);
                                aData.BoneGlobalValues[bone] = newRotation;
                            }
                            animator.SetBoneCustomParentRotation(bone, newRotation);

                        }
                    }
                }
            }
            else
            {
                // Global mode mirrors the local branch, but tracks BoneGlobalValues and applies
                // custom parent rotations instead of transforms.
                foreach (int bone in _allBones)
                {
                    Quaternion targetBoneRotation = aData.Combat.SpecificCombat.GetTargetBoneRotation(bone, lookAngle);

                    if (targetBoneRotation != Quaternion.Identity)
                    {
                        Quaternion oldRotation;
                        if (!aData.BoneGlobalValues.TryGetValue(bone, out oldRotation))
                            oldRotation = Quaternion.Identity;

                        float angle = GeomHelper.GetAngleBetweenQuaternionsRadians(targetBoneRotation, oldRotation);

                        Quaternion newRotation;
                        if (angle < angleDelta)
                        {
                            newRotation = targetBoneRotation;
                        }
                        else
                        {
                            newRotation = oldRotation.NLerp(targetBoneRotation, angleDelta / angle);
                        }

                        aData.BoneGlobalValues[bone] = newRotation;
                        animator.SetBoneCustomParentRotation(bone, newRotation);
                    }
                    else if (aData.BoneGlobalValues.ContainsKey(bone))
                    {
                        Quaternion oldRotation = aData.BoneGlobalValues[bone];
                        float angle = GeomHelper.GetAngleBetweenQuaternionsRadians(oldRotation, Quaternion.Identity);
                        Quaternion newRotation;

                        if (angle < angleDelta)
                        {
                            newRotation = Quaternion.Identity;
                            aData.BoneGlobalValues.Remove(bone);
                        }
                        else
                        {
                            newRotation = oldRotation.NLerp(Quaternion.Identity, angleDelta / angle);
                            aData.BoneGlobalValues[bone] = newRotation;
                        }
                        
                        animator.SetBoneCustomParentRotation(bone, newRotation);
                    }
                }



                // Local transforms left over from local mode are eased back to identity the same
                // way.
                if (aData.BoneLocalValues.Count > 0)
                {
                    foreach (int bone in _allBones)
                    {
                        Quaternion oldRotation;
                        if (aData.BoneLocalValues.TryGetValue(bone, out oldRotation))
                        {
                            float angle = GeomHelper.GetAngleBetweenQuaternionsRadians(oldRotation, Quaternion.Identity);
                            
                            Quaternion newRotation;
                            if (angle < angleDelta)
                            {
                                newRotation = Quaternion.Identity;
                                aData.BoneLocalValues.Remove(bone);
                            }
                            else
                            {
                                newRotation = oldRotation.NLerp(Quaternion.Identity, angleDelta / angle);
                                aData.BoneLocalValues[bone] = newRotation;
                            }

                            animator.SetBoneCustomTransform(bone, new Transform(newRotation));
                        }
                    }
                }
            }

        }
    }
}
