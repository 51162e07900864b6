/*
 * Bow combat: the constructor sets the unarmed and ranged hit processors, and Init loads weapon
 * data and maps each combat action to its bow handler. ShootArrow spawns a physics-driven arrow,
 * sets its damping and mass, and pushes it along its own local up axis. On machines other than a
 * dedicated server, it also plays a looping flight sound. A per-arrow tracker follows the arrow
 * position each battle frame to estimate velocity, and the sound's update callback uses that
 * velocity to place the loop in 3D and to stop it once the arrow comes to rest.
 */
using BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat.ActionHandlers;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat;
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged
{
    internal class BowCombatSystem : AbstractCombatSystem<BowAgentCombat, BowHitProcessor, RangedHitProcessor, BowWeaponSystem, BowCombatSystem>
    {
        public BowCombatSystem() : base()
        {
            MeleeHitProcessor = new UnarmedHitProcessor();
            RangedHitProcessor = new RangedHitProcessor();
        }

        public override void Init()
        {
            // Weapon data is read before any handler is registered, so handlers can use the loaded
            // values.
            ReadJson(BelroTo.GetDataPath("bowWeaponData.json"));

            ActionHandlers.Add(CombatAction.Special, new SpecialActionHandler(this));

            ActionHandlers.Add(CombatAction.Idle, new BowIdleHandler(this));
            ActionHandlers.Add(CombatAction.RangedNocking, new BowAttackNockingHandler(this));
            ActionHandlers.Add(CombatAction.RangedUnNocking, new BowAttackUnNockingHandler(this));
            ActionHandlers.Add(CombatAction.RangedNocked, new BowAttackNockedHandler(this));
            ActionHandlers.Add(CombatAction.AttackReady, new BowAttackReadyHandler(this));
            ActionHandlers.Add(CombatAction.AttackHold, new BowAttackHoldHandler(this));
            ActionHandlers.Add(CombatAction.AttackRelease, new BowAttackReleaseHandler(this));
            ActionHandlers.Add(CombatAction.Kick, new BowKickHandler(this));
            ActionHandlers.Add(CombatAction.KickedStagger, new BowKickStaggerHandler(this));
            ActionHandlers.Add(CombatAction.Bash, new BowBashHandler(this));
            ActionHandlers.Add(CombatAction.BashedStagger, new BowBashStaggerHandler(this));
            ActionHandlers.Add(CombatAction.KickStaggerRecover, new BowKickStaggerRecoverHandler(this));
            ActionHandlers.Add(CombatAction.BashStaggerRecover, new BowBashStaggerRecoverHandler(this));
            // CombatAction.Null gets its own BowHurtHandler instance, so an agent with no set
            // action is routed to the same handler type as Hurt.
            ActionHandlers.Add(CombatAction.Null, new BowHurtHandler(this));
            ActionHandlers.Add(CombatAction.Hurt, new BowHurtHandler(this));
        }

        /// <summary>
        /// Estimates an arrow's velocity as position change divided by frame time. It hooks itself
        /// to the battle frame event on construction and unhooks once the arrow is gone or
        /// invisible.
        /// </summary>
        private class ProjectileVelocityTracker
        {
            private const float MAX_ARROW_SPEED = 100f;
            public Vector3 Velocity;
            public float Life;

            private Entity entity;
            private Vector3 lastPosition;

            public ProjectileVelocityTracker(Entity e)
            {
                entity = e;
                lastPosition = entity.Position.Translation;
                BattleEvent.BattleFrameStarted(Update, true);
            }

            private void Update(float time)
            {
                // After unhooking, Life and Velocity keep their last values, which the sound
                // callback still reads.
                if (entity == null || !Helper.IsVisible(entity))
                {
                    entity = null;
                    BattleEvent.BattleFrameStarted(Update, false);
                    return;
                }
                Life += time;
                // For example, moving 1.5 units in a 0.02 s frame gives a speed of 75. Moving 3
                // units gives 150, which is clamped to 100 below.
                Velocity = (entity.Position.Translation - lastPosition) / time;
                // Skipping zero velocity avoids normalizing a zero-length vector.
                if (Velocity.Length() > 0)
                {
                    var direction = Velocity.Normalize();
                    var length = Velocity.Length();
                    Velocity = Mathf.Clamp(length, 0, MAX_ARROW_SPEED) * direction;
                }
                lastPosition = entity.Position.Translation;
                // After half a second, a squared speed under 0.1 (speed under about 0.32) counts
                // as at rest. Clearing entity makes the next Update unhook the tracker.
                if (Life > 0.5f && Velocity.LengthSqr() < 0.1f)
                {
                    entity = null;
                }
            }
        }

        /// <summary>
        /// Returns the spawned arrow entity. The force is scaled by nothing here and is applied
        /// once at launch.
        /// </summary>
        public static Entity ShootArrow(int shooterId, Transform pos, Blueprint arrowBlueprint, float force, float mass)
        {
            var e = SuperKludge.SpawnProjectile(pos, arrowBlueprint, shooterId);
            e.SetAngularDamping(BowSystemConstants.AngularDamping);
            e.SetLinearDamping(BowSystemConstants.LinearDamping);
            e.SetMaxAngularVelocity(10000f);
            // Mass comes from the caller, together with a unit vector and the entity's existing
            // center of mass.
            e.SetMassProperties(mass, new Vector3(1f, 1f, 1f), e.GetCenterOfMass());

            // The force lies on the spawn transform's local Y axis, rotated into world space. For
            // example, force 40 becomes (0, 40, 0) before rotation.
            var worldForce = pos.Rotation.Parent(new Vector3(0, force, 0));
            // The force is applied at local point (0, 1, 0) of the arrow.
            e.AddForceLocalized(worldForce, new Vector3(0, 1, 0), true);

            // Dedicated servers skip the flight sound and the tracker entirely.
            if (!Game.IsDedicatedServer)
            {
                SoundEvent arrowLoopSound = SoundSystem._soundsDictionary["lbow_arrow_loop"];
                ProjectileVelocityTracker tracker = new ProjectileVelocityTracker(e);
                SoundTrigger.PlayInstanceWithParameter(new List<SoundEvent>
                {
                    arrowLoopSound
                },
                agent: null,
                param: null,
                UpdateEvent: (instance, param, proj) =>
                {
                    // proj is the entity passed as source below.
                    var entity = proj as Entity;
                    if (entity == null)
                    {
                        instance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                        return;
                    }
                    if (!Helper.IsVisible(entity))
                    {
                        instance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                        return;
                    }
                    // This repeats the tracker's rest test, so the loop stops when the arrow
                    // settles. The lambda captures the tracker, so it holds a reference to it for
                    // as long as the callback is held.
                    if (tracker.Life > 0.5f && tracker.Velocity.LengthSqr() < 0.1f)
                    {
                        instance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                        return;
                    }

                    // Position comes from the entity transform and velocity from the tracker's
                    // clamped estimate.
                    instance.set3DAttributes(SoundSystem.GetTransformVelocity(entity.Position, tracker.Velocity));
                },
                 source: e);
            }
            return e;
        }
    }
}
