/*
 * Sets up the crossbow combat system and fires crossbow bolts. Init loads crossbow weapon data
 * from JSON and registers one handler for each combat action the crossbow supports. ShootBolt
 * spawns and launches a physics projectile. On clients it also plays a shot sound and a looping
 * flight sound. ProjectileVelocityTracker estimates the bolt's velocity each battle frame, and the
 * sound loop reads that estimate to place the sound and to decide when to stop.
 */
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Logging;
using System;
using System.Collections.Generic;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.CrossbowCombat;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.CrossbowCombat.ActionHandlers;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged
{
    internal class CrossbowCombatSystem : AbstractCombatSystem<CrossbowAgentCombat, CrossbowHitProcessor, RangedHitProcessor, CrossbowWeaponSystem, CrossbowCombatSystem>
    {
        public CrossbowCombatSystem()
        {
            // Crossbow melee hits are processed as unarmed hits; bolts go through the shared
            // ranged processor.
            this.MeleeHitProcessor = new UnarmedHitProcessor();
            this.RangedHitProcessor = new RangedHitProcessor();
        }

        public override void Init()
        {
            // Weapon data is read before the handlers are registered.
            this.ReadJson(BelroTo.GetDataPath("crossbowWeaponData.json"));

            this.ActionHandlers.Add(CombatAction.Special, new SpecialActionHandler(this));
            this.ActionHandlers.Add(CombatAction.Idle, new CrossbowIdleHandler(this));
            this.ActionHandlers.Add(CombatAction.RangedPulling, new CrossbowPullingHandler(this));
            this.ActionHandlers.Add(CombatAction.RangedNocking, new CrossbowAttackNockingHandler(this));
            this.ActionHandlers.Add(CombatAction.RangedUnNocking, new CrossbowAttackUnNockingHandler(this));
            this.ActionHandlers.Add(CombatAction.RangedNocked, new CrossbowAttackNockedHandler(this));
            this.ActionHandlers.Add(CombatAction.AttackReady, new CrossbowAttackReadyHandler(this));
            this.ActionHandlers.Add(CombatAction.AttackHold, new CrossbowAttackHoldHandler(this));
            this.ActionHandlers.Add(CombatAction.AttackRelease, new CrossbowAttackReleaseHandler(this));
            this.ActionHandlers.Add(CombatAction.Kick, new CrossbowKickHandler(this));
            this.ActionHandlers.Add(CombatAction.KickedStagger, new CrossbowKickStaggerHandler(this));
            this.ActionHandlers.Add(CombatAction.Bash, new CrossbowBashHandler(this));
            this.ActionHandlers.Add(CombatAction.BashedStagger, new CrossbowBashStaggerHandler(this));
            this.ActionHandlers.Add(CombatAction.KickStaggerRecover, new CrossbowKickStaggerRecoverHandler(this));
            this.ActionHandlers.Add(CombatAction.BashStaggerRecover, new CrossbowBashStaggerRecoverHandler(this));
            // Null and Hurt each get their own CrossbowHurtHandler instance, so an agent with no
            // current action is handled as hurt.
            this.ActionHandlers.Add(CombatAction.Null, new CrossbowHurtHandler(this));
            this.ActionHandlers.Add(CombatAction.Hurt, new CrossbowHurtHandler(this));
        }

        /// <summary>
        /// Shoots a bolt out of a crossbow, and adjusts its flight parameters.
        /// </summary>
        public static Entity ShootBolt(int shooterId, Transform pos, Blueprint arrowBlueprint, float force, float mass)
        {
            var projectile = SuperKludge.SpawnProjectile(pos, arrowBlueprint, shooterId);

            projectile.SetAngularDamping(BowSystemConstants.AngularDamping);
            projectile.SetLinearDamping(BowSystemConstants.LinearDamping);
            projectile.SetMaxAngularVelocity(10000f);
            // The projectile's mass comes from the caller; the vector and centre of mass are
            // passed as shown, keeping the spawned centre.
            projectile.SetMassProperties(mass, new Vector3(1f, 1f, 1f), projectile.GetCenterOfMass());

            // The launch force points along the local +Y axis scaled by force, and is turned into
            // world space by the shot transform's rotation.
            var force_vec = pos.Rotation.Parent(new Vector3(0, force, 0));

            projectile.AddForceLocalized(force_vec, new Vector3(0, 1, 0), true);

            // Dedicated servers skip all sound, including the velocity tracker, which only exists
            // for the flight sound.
            if (!Game.IsDedicatedServer)
            {
                SoundTrigger.PlaySoundOnPosition(
                    SoundRules.SoundRuleDict["_player_shoot_xbow"].GetSound(),
                    pos.Translation
                );
                var bolt_loop = SoundSystem._soundsDictionary["xbow_bolt_loop"];
                var tracker = new ProjectileVelocityTracker(projectile);
                SoundTrigger.PlayInstanceWithParameter(
                    new List<SoundEvent> { bolt_loop },
                    null,
                    null,
                    (instance, param, proj) =>
                    {
                        // This callback runs for the looping sound with the projectile as its
                        // argument. The loop stops at once if the bolt is gone, hidden, or nearly
                        // still after half a second; otherwise its 3D position and velocity are
                        // updated.
                        Entity projectile_entity = (proj as Entity);
                        if (projectile_entity == null)
                        {
                            instance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                            return;
                        }
                        if (!projectile_entity.IsVisible())
                        {
                            instance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                            return;
                        }
                        // A squared speed below 0.1 is a speed below about 0.32 units per second.
                        if (tracker.Life > 0.5f && tracker.Velocity.LengthSqr() < 0.1f)
                        {
                            instance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                            return;
                        }
                        instance.set3DAttributes(SoundSystem.GetTransformVelocity(projectile_entity.Position, tracker.Velocity));
                    },
                    projectile
                );
            }
            return projectile;
        }

        static public void SetInitialProjectileVelocity(float time)
        {
            foreach (var pair in global::BelroTo.Mod.Combat.ProjectilesToRemove)
            {
            }
        }

        /// <summary>
        /// Estimates a projectile's velocity from its frame-to-frame movement, using its own battle
        /// frame subscription.
        /// </summary>
        private class ProjectileVelocityTracker
        {
            public Vector3 Velocity;
            public float Life;

            Entity entity;
            Vector3 lastPosition;

            public ProjectileVelocityTracker(Entity e)
            {
                entity = e;
                lastPosition = entity.Position.Translation;
                // The true argument subscribes Update to every battle frame; Update later passes
                // false to unsubscribe.
                BattleEvent.BattleFrameStarted(Update, true);
            }

            const float BOLT_MAX_SPEED = 100f;

            void Update(float time)
            {
                // When the entity is gone or hidden, Update unsubscribes and drops the reference.
                // Velocity and Life keep their last values for the sound callback.
                if (entity == null || !entity.IsVisible())
                {
                    BattleEvent.BattleFrameStarted(Update, false);
                    entity = null;
                    return;
                }

                Life += time;
                // Velocity is the displacement divided by frame time, e.g. 3 units moved in 0.02 s
                // gives 150.
                Velocity = (entity.Position.Translation - lastPosition) / time;
                if (Velocity.Length() > 0)
                {
                    var nrom = Velocity.Normalize();
                    var spd = Velocity.Length();
                    // The speed is clamped to BOLT_MAX_SPEED while keeping direction, so 150
                    // becomes 100 along the same heading.
                    Velocity = Mathf.Clamp(spd, 0, BOLT_MAX_SPEED) * nrom;
                }
                lastPosition = entity.Position.Translation;
                if (Life > 0.5f && Velocity.LengthSqr() < 0.1f)
                {
                    // A bolt that has come to rest is released here; the next Update sees the null
                    // entity and unsubscribes.
                    entity = null;
                }
            }
        }
    }
}
