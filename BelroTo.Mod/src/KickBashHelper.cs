/*
 * Detects hits from kicks, weapon bashes and shield bashes on the server; every check is skipped
 * when Network.IsClient. Each check runs only while the attacker's SpecificCombat action is
 * unfinished and its Progress is inside a window. It tests a physics shape against the scene and
 * sets ActionFinished on the first contact, so one action lands at most one hit. A victim is
 * affected only when it is an alive agent that Combat.AgentCanAttackAgent allows. Kicks and bashes
 * also report a non-damaging hit to the team-hit punisher when one exists.
 */
using System;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal static class KickBashHelper
    {
        /// <summary>
        /// Shared probe shapes built once with radii 0.05 and 0.12, centred at the origin so each
        /// query places them by the transform it passes.
        /// </summary>
        public static Shape KickSphere, BashSphere;

        static KickBashHelper()
        {
            KickSphere = new Shape(new SphereGeometry(0.05f, Vector3.Zero), true, true);
            BashSphere = new Shape(new SphereGeometry(0.12f, Vector3.Zero), true, true);
        }

        public static void CheckKickProgress(Agent agent)
        {
            var humanAgentData = agent.Get<HumanAgentData>();

            var specificCombat = humanAgentData.Combat.SpecificCombat;

            // The kick window is Progress 0.15 to 0.7, inclusive.
            if (!Sdk.Internals.Network.Network.IsClient && specificCombat.ActionFinished == false &&
                specificCombat.Progress >= 0.15f && specificCombat.Progress <= 0.7f)
            {
                OverlapHit overlapHit = default(OverlapHit);

                // The filter includes static geometry, terrain and props, so striking a wall also
                // ends the kick without affecting anyone.
                if (World.Scene.Overlap(KickSphere, agent.GetBonePosition(24), 0,
                    PhysicsHelper.GetQueryFilter(
                        PhysicsObjectFlags.Dynamic | PhysicsObjectFlags.Static | PhysicsObjectFlags.Terrain |
                        PhysicsObjectFlags.Hitbox | PhysicsObjectFlags.Prop, PhysicsQueryFlags.None,
                        (uint)(agent.Id + 1)), ref overlapHit))
                {
                    // This is set before the entity check, so any contact, agent or not, uses up
                    // the kick.
                    specificCombat.ActionFinished = true;
                    if (overlapHit.Entity != null)
                    {
                        var victimAgent = Agent.FromEntity(overlapHit.Entity);
                        if (victimAgent != null && victimAgent.IsAlive && Combat.AgentCanAttackAgent(agent, victimAgent))
                        {
                            BelroTo.Game.TeamhitsPunisher?.AgentNonDamagingHitAgent(victimAgent, agent);
                            // Knocks the victim back with strength 5 along the direction from
                            // kicker to victim.
                            HitResults.Kicked(victimAgent.Get<HumanAgentData>(), 5f,
                                (victimAgent.Position.Translation - agent.Position.Translation).Normalize());
                        }
                    }
                }
            }
        }

        public static void CheckBashProgress(Agent agent)
        {
            var humanAgentData = agent.Get<HumanAgentData>();

            AbstractWeaponSpecificCombat specificCombat = humanAgentData.Combat.SpecificCombat;

            // The bash window is the narrower range 0.35 to 0.45.
            if (!Sdk.Internals.Network.Network.IsClient && specificCombat.ActionFinished == false &&
                specificCombat.Progress <= 0.45f && specificCombat.Progress >= 0.35f)
            {
                Transform currentPosition = agent.GetBonePosition((int)Common.Common.Bones.RHand);
                // Sweeping from the saved position to the current right-hand position catches
                // hitboxes the hand passed through between the two positions, not only where it
                // ends up.
                Transform previousPosition = agent.Get<HumanAgentData>().Combat.SavedBonePosition;

                SweepHit sweepHit = default(SweepHit);
                // Only hitboxes are queried, so a bash ignores walls and terrain and keeps
                // ActionFinished false until the sweep crosses a hitbox.
                if (World.Scene.Sweep(BashSphere, previousPosition,
                    currentPosition.Translation - previousPosition.Translation, 0,
                    PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.Hitbox, PhysicsQueryFlags.None,
                        (uint)(agent.Id + 1)), out sweepHit))
                {
                    specificCombat.ActionFinished = true;

                    if (sweepHit.Entity != null)
                    {
                        var victimAgent = Agent.FromEntity(sweepHit.Entity);

                        if (victimAgent != null && victimAgent.IsAlive && Combat.AgentCanAttackAgent(agent, victimAgent))
                        {
                            BelroTo.Game.TeamhitsPunisher?.AgentNonDamagingHitAgent(victimAgent, agent);
                            Vector3 bashDirection = victimAgent.Position.Translation - agent.Position.Translation;
                            // If both agents stand at the same point, the offset cannot be
                            // normalized, so a unit X direction is used instead.
                            if (bashDirection.LengthSqr() <= float.Epsilon)
                            {
                                bashDirection.X = 1.0f;
                            }
                            else
                            {
                                bashDirection.Normalize();
                            }

                            HitResults.Bashed(victimAgent.Get<HumanAgentData>(), 5f, bashDirection);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overlaps each collision shape of the equipped shield's DefaultShield part, placed at the
        /// left forearm bone, and stops at the first shape that touches a hitbox. The same 0.35 to
        /// 0.45 window applies.
        /// </summary>
        public static void CheckShieldBashProgress(Agent agent)
        {
            var humanAgentData = agent.Get<HumanAgentData>();

            AbstractWeaponSpecificCombat specificCombat = humanAgentData.Combat.SpecificCombat;

            if (!Sdk.Internals.Network.Network.IsClient && specificCombat.ActionFinished == false &&
                specificCombat.Progress <= 0.45f && specificCombat.Progress >= 0.35f)
            {
                Transform shieldBonePosition = agent.GetBonePosition((int)Common.Common.Bones.LForearm);

                Body shieldBody = humanAgentData.Inventory.ShieldEquipped.Blueprint.Parts[ItemPartEnum.DefaultShield]
                    .Item1.Body;

                for (var i = 0; i < shieldBody.PartCount; ++i)
                {
                    Shape shape = shieldBody.GetShape(i);

                    OverlapHit overlapHit = default(OverlapHit);
                    if (World.Scene.Overlap(shape, shieldBonePosition, 0,
                        PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.Hitbox, PhysicsQueryFlags.None,
                            (uint)(agent.Id + 1)), ref overlapHit))
                    {
                        specificCombat.ActionFinished = true;

                        if (overlapHit.Entity != null)
                        {
                            var victimAgent = Agent.FromEntity(overlapHit.Entity);

                            if (victimAgent != null && victimAgent.IsAlive &&
                                Combat.AgentCanAttackAgent(agent, victimAgent))
                            {
                                // Starts the victim's bash stagger, directed from basher to
                                // victim.
                                victimAgent.Get<HumanAgentData>().Combat.SpecificCombat.ReceiveStartBashStaggering(
                                    0.64f, 5f, (victimAgent.Position.Translation - agent.Position.Translation)
                                    .Normalize());
                            }
                            // Raised for any entity that was hit, even when the victim check above
                            // fails.
                            BelroTo.QuestEvents?.OnAgentHitShieldbash(agent);
                        }

                        // Only the first touching shape counts; the remaining shapes are not
                        // tested.
                        break;
                    }
                }
            }
        }
    }
}
