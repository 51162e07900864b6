/*
 * Runs melee hit detection for every living human agent that is releasing an attack with its
 * weapon still active. The weapon tip pose comes from the saved bone transform, and the tip's
 * motion comes from the current transform of bone 8. If the tip moved, its shape is swept along
 * that motion; if not, an overlap is tested at the saved pose. The first hit clears ActiveWeapon,
 * so a swing registers once. The hit is then routed into the agent's combat data: a target record
 * in Combat.Hit, an entity hit, a wall knockback, a target-dummy event or a terrain hit.
 */
using System;
using BelroTo.Sdk.Internals;
using BelroTo.Common.Common;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Melee
{
    internal class MeleeCollisionsController
    {
        private const PhysicsObjectFlags PhysicsFlags = PhysicsObjectFlags.Dynamic | PhysicsObjectFlags.Static |
                                                PhysicsObjectFlags.Terrain | PhysicsObjectFlags.Weapon |
                                                PhysicsObjectFlags.Shield | PhysicsObjectFlags.Projectile |
                                                PhysicsObjectFlags.Hitbox | PhysicsObjectFlags.Prop;

        /// <summary>
        /// These strings are matched as substrings of the hit body's Path.
        /// </summary>
        private const string INVIS_WALL = "invisible_wall";
        private const string TARGET_DUMMY = "target_dummy";

        public static void Update()
        {
            foreach (var agent in World.Agents)
            {
                // The discard pattern only tests the UserData type, so dead agents and non-humans
                // are skipped before any Get call.
                if(agent.IsDead || !(agent.UserData is HumanAgentData _))
                    continue;
                
                var myData = agent.Get<HumanAgentData>();
                
                // Only the attack-release phase is checked. Because ActiveWeapon is cleared on the
                // first hit, later frames of the same swing are skipped.
                if (myData.Combat.Action != CombatAction.AttackRelease || !myData.Combat.ActiveWeapon)
                    continue;
                // tr is the stored bone transform; newTr is the current transform of bone 8. The
                // gap between the two is the weapon's motion to test.
                var tr = agent.Get<HumanAgentData>().Combat.SavedBonePosition;
                var newTr = agent.GetBonePosition(8);

                var efLength = agent.Get<HumanAgentData>().Inventory.MeleeWeapon.EffectiveLength;
                // Takes the first shape of the body of the weapon's first part. The cast throws if
                // that part is not a SimplePartInstance.
                var weaponShape =
                    ((SimplePartInstance)agent.Get<HumanAgentData>().Inventory.MeleeWeapon.Parts[0]).BasePart.Body.GetShape(0);

                // Moves the saved bone pose forward by the effective length and turns it 180
                // degrees about up. Example: bone at (0,0,1) with length 1.2 places the tip at
                // (0,0,1) + 1.2 times the bone's Forward.
                var weaponPose = tr.ReplaceTranslation(tr.Translation + tr.Forward * efLength)
                    .RotateUp(MathHelper.Rad180Degrees);

                // The current pose goes through the same construction; its tip translation minus
                // the saved tip translation is the sweep vector.
                var sweep = newTr.ReplaceTranslation(newTr.Translation + newTr.Forward * efLength)
                                .RotateUp(MathHelper.Rad180Degrees).Translation - weaponPose.Translation;

                // When the tip has not moved, the else branch runs an overlap at the saved pose
                // instead of a sweep.
                if (sweep != Vector3.Zero)
                {
                    SweepHit sweepHit = default;
                    // Only the single hit written into sweepHit is processed. The filter covers
                    // world, weapons, shields, projectiles, hitboxes and props.
                    if (World.Scene.Sweep(weaponShape, weaponPose, sweep,
                        SweepFlags.Static | SweepFlags.Anything,
                        PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.Dynamic | PhysicsObjectFlags.Static |
                                                     PhysicsObjectFlags.Terrain | PhysicsObjectFlags.Weapon |
                                                     PhysicsObjectFlags.Shield | PhysicsObjectFlags.Projectile |
                                                     PhysicsObjectFlags.Hitbox | PhysicsObjectFlags.Prop,
                            PhysicsQueryFlags.None, (uint) (agent.Id + 1)), ref sweepHit))
                    {
                        // Cleared for any hit, including terrain and walls, which ends hit checks
                        // for this swing.
                        agent.Get<HumanAgentData>().Combat.ActiveWeapon = false;
                        // An entity with UserData is read as an agent entity through
                        // AgentEntityData.
                        if (sweepHit.Entity != null && sweepHit.Entity.UserData != null)
                        {
                            var entityData = sweepHit.Entity.Get<AgentEntityData>();

                            // An unknown body instance logs a message and skips to the next agent.
                            // The weapon stays deactivated.
                            if (!entityData.Bodies.TryGetValue(sweepHit.EntityBodyInstance, out var bodyData))
                            {
                                Game.Message(
                                    "Coulnd't find body with id: " + sweepHit.EntityBodyInstance +
                                    "!!!!!");
                                continue;
                            }

                            var target = World.GetAgentById(entityData.AgentId);

                            // If both agents sit at the same point, X is set to 1 so Normalize
                            // gets a non-zero vector.
                            var translation = target.Position.Translation - agent.Position.Translation;
                            
                            if(translation.LengthSqr() <= float.Epsilon)
                                translation.X = 1;
                            
                            // dot is negative when the target lies behind the attacker's facing.
                            var dot = agent.Position.Forward.Dot(translation.Normalize());

                            // The else binds to the inner if. When AgentCanBeHitByAgent is set and
                            // refuses, nothing more happens. Otherwise, a target behind the
                            // attacker, or one AgentCanDamageAgent refuses, is treated as a plain
                            // entity hit. Every other target is stored in Combat.Hit with its
                            // bone, hitbox flag and contact point.
                            if(My.Gamemode.LogicCombat.AgentCanBeHitByAgent == null || BelroTo.Game.LogicCombat.AgentCanBeHitByAgent(target, agent))
                                if (dot < 0f || (My.Gamemode.LogicCombat.AgentCanDamageAgent != null && !BelroTo.Game.LogicCombat.AgentCanDamageAgent(target, agent)))
                                    agent.Get<HumanAgentData>().Combat.AgentOnHitEntity(agent,
                                        sweepHit.Entity, sweepHit.Position);
                            else
                                agent.Get<HumanAgentData>().Combat.Hit =
                                    new Tuple<Agent, Bones, bool, Vector3>(
                                        target, AgentEntityData.GetBone(bodyData),
                                        AgentEntityData.IsHitbox(bodyData), sweepHit.Position);
                        }
                        else if (sweepHit.Entity != null)
                        {
                            // A wall or dummy match here does not end the branch. Any entity
                            // outside the corpse set also gets AgentOnHitEntity, so a wall hit
                            // raises both the knockback call and the entity hit.
                            if (sweepHit.Body.Path.Contains(INVIS_WALL))
                                agent.Get<HumanAgentData>().Combat.AgentOnHitKnockbackWall(agent,
                                    sweepHit.Entity, sweepHit.Position);
                            else if (sweepHit.Body.Path.Contains(TARGET_DUMMY))
                                BelroTo.Game.LogicCombat.CombatEvents.InvokeAgentHitTargetDummy(agent, sweepHit.Entity);

                            if (!BelroTo.Game.CorpsesManager._corpsesEntities.Contains(sweepHit.Entity))
                                agent.Get<HumanAgentData>().Combat.AgentOnHitEntity(agent,
                                    sweepHit.Entity, sweepHit.Position);
                        }
                        else
                            agent.Get<HumanAgentData>().Combat.AgentOnHitTerrain(agent, sweepHit.Position);
                    }
                }
                else
                {
                    // The overlap branch also sets HitDetected. It reports the tip translation as
                    // the contact point, since no hit position is read from overlapHit.
                    OverlapHit overlapHit = default;
                    if (World.Scene.Overlap(weaponShape, weaponPose, OverlapFlags.Objects,
                        PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.All, PhysicsQueryFlags.None,
                            (uint) (agent.Id + 1)), ref overlapHit))
                    {
                        agent.Get<HumanAgentData>().Combat.HitDetected = true;
                        agent.Get<HumanAgentData>().Combat.ActiveWeapon = false;
                        if (overlapHit.Entity != null &&
                            overlapHit.Entity.UserData != null)
                        {
                            var entityData = overlapHit.Entity.Get<AgentEntityData>();
                            int bodyId;
                            // Unlike the sweep branch, agent hits here go straight into
                            // Combat.Hit, without the facing or gamemode permission checks.
                            if (!entityData.Bodies.TryGetValue(overlapHit.EntityBodyInstance,
                                out bodyId))
                            {
                                Game.Message(
                                    "Coulnd't find body with id: " + overlapHit.EntityBodyInstance +
                                    "!!!!!");
                                continue;
                            }

                            var target = World.GetAgentById(entityData.AgentId);

                            agent.Get<HumanAgentData>().Combat.Hit =
                                new Tuple<Agent, Bones, bool, Vector3>(target, AgentEntityData.GetBone(bodyId),
                                    AgentEntityData.IsHitbox(bodyId), weaponPose.Translation);
                        }
                        else if (overlapHit.Entity != null)
                        {
                            // Every entity without UserData is treated the same here, with no
                            // wall, dummy or corpse distinction.
                            agent.Get<HumanAgentData>().Combat.AgentOnHitEntity(agent,
                                overlapHit.Entity, weaponPose.Translation);
                        }
                        else
                            agent.Get<HumanAgentData>().Combat.AgentOnHitTerrain(agent, weaponPose.Translation);
                    }
                }
            }
        }
    }
}
