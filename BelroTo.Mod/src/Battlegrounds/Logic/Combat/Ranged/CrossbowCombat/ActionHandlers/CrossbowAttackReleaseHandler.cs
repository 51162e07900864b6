/*
 * Fires the bolt and runs the release animation. StartReleasing strips the bolt visuals, spawns a
 * physics bolt through CrossbowCombatSystem.ShootBolt, and attaches a ProjectileData record and a
 * touch callback. It then clears StringPulled so the next load starts with a pull. Non-client
 * peers use the server path, whose callback sorts hits into terrain, agent or other entity and
 * applies each bolt once through ProjectileData.HitDetected. Clients spawn their own bolt, whose
 * callback only removes it or leaves a stuck model and a sound.
 */
using System;
using System.Collections.Generic;
using BelroTo.Mod;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.CrossbowCombat.ActionHandlers
{
    internal class CrossbowAttackReleaseHandler : AbstractCrossbowCombatActionHandler
    {
        public CrossbowAttackReleaseHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        { }

        public override void Update(float time)
        {
            
            if (!Sdk.Internals.Game.IsDedicatedServer)
            {
                // The bend goes from 0.5 at progress 0 to 0 at progress 1, undoing the 0 to 0.5
                // bend that the pulling handler applies; at progress 0.5 it is 0.25. It is skipped
                // on a dedicated server.
                Agent.Get<HumanAgentData>().Combat.CrosssbowCombat?.ProcessBowVertexAnimation(0.5f - (Progress / 2));
            }

            if (_arrow != null && _arrow.Scene != null)
            {
                TraceArrowUpdate();
            }

            // After the animation ends, the agent stays in release at half speed until the intent
            // is clear, then goes idle.
            if (Progress >= 1)
            {
                SetSpeedModifier(0.5f);
                if (IntendedAction == CombatAction.Null)
                {
                    IdleHandler.SetIdle();
                }
            }
        }

        public void StartReleasing()
        {
            Agent.Get<HumanAgentData>().Combat.CrosssbowCombat?.RemoveBoltFromHandVisual();
            Agent.Get<HumanAgentData>().Combat.CrosssbowCombat?.RemoveBoltFromCrossbowVisual();

            // Any peer that is not a client spawns the bolt whose hits are applied to agents and
            // entities; a client spawns a local bolt whose hits only produce effects.
            if (!Network.IsClient)
            {
                SpawnProjectileServer();
            }
            else
            {
                SpawnProjectileClient();
            }

            Agent.PlayAction(1, WeaponSystem.AttackRelease, AgentActionNetworkMode.Full, CombatHelper.CalcCrossbowAttackSpeed(Agent.Get<HumanAgentData>()));
            Action = CombatAction.AttackRelease;
            // Cleared so that CheckForActions pulls the string again on the next DefendRaise
            // instead of nocking straight away.
            Combat.StringPulled = false;
        }

        /// <summary>
        /// Applies only the visual half of StartReleasing when the action change comes from the
        /// network; no bolt is spawned here.
        /// </summary>
        public override void OnActionChangedNetwork()
        {
            Agent.Get<HumanAgentData>().Combat.CrosssbowCombat?.RemoveBoltFromHandVisual();
            Agent.Get<HumanAgentData>().Combat.CrosssbowCombat?.RemoveBoltFromCrossbowVisual();
        }

        public static float _a { get; set; }
        public static float _b { get; set; }
        public static float _c { get; set; }

        private void SpawnProjectileClient()
        {
            // The launch transform comes from an agent bone, with its scaling swapped for the
            // in-flight blueprint's model scale so the bolt is sized like the model.
            var transform = Agent.GetBonePosition(13);
            var attackStrength = CombatHelper.CalcCrossbowAttackStrength(Agent.Get<HumanAgentData>());
            var projectile = Agent.Get<HumanAgentData>().Inventory.SelectedProjectile;
            // Client bolts use three quarters of the projectile mass, while the server path uses
            // the full mass; for a mass of 0.08 the client bolt gets 0.06.
            var mass = projectile.Type.Mass * 0.75f;
            var blueprint = AssetsHelper.Blueprint(CrossbowSystemConstants.BoltsInFlightBlueprintPath + projectile.Type.BlueprintName);
            var realScale = blueprint.GetModelTransform(0);
            var arrow = CrossbowCombatSystem.ShootBolt(Agent.Id, transform.ReplaceScaling(realScale.Scaling), blueprint, attackStrength, mass);
            ProjectileData data = new ProjectileData()
            {
                SourceData = Agent.Get<HumanAgentData>(),
                FiredPosition = transform.Translation,
                AgentVelocity = Agent.Velocity,
                Weapon = Agent.Get<HumanAgentData>().Inventory.WeaponEquipped as RangedWeaponInstance,
                Projectile = Agent.Get<HumanAgentData>().Inventory.SelectedProjectile.Type,
            };

            arrow.UserData = data;

            TraceArrow(arrow);

            // The handler unsubscribes itself after the first touch, so each bolt reacts to one
            // contact only.
            arrow.TouchFound += BoltOnHitClient;
        }

        private void BoltOnHitClient(EntityTouchItem src, EntityTouchItem dst, EntityTouchFoundData data)
        {
            // A bolt that touches an agent is simply removed. Anything else, including terrain
            // where dst.Entity is null, leaves a static bolt model at the contact point and plays
            // the stone impact sound whatever the surface.
            if (dst.Entity != null && Sdk.Internals.Agent.FromEntity(dst.Entity) != null)
            {
                Mod.Combat.RemoveProjectile(src.Entity);
            }
            else
            {
                var projectile = Agent.Get<HumanAgentData>().Inventory.SelectedProjectile;
                Blueprint blueprintInFlight = AssetsHelper.Blueprint(CrossbowSystemConstants.BoltsInFlightBlueprintPath + projectile.Type.BlueprintName);
                Model modelOnHit = AssetsHelper.Model(CrossbowSystemConstants.BoltsModelPath + projectile.Type.ModelName);

                Mod.Combat.SpawnProjectileModel(src.Entity.Position.ReplaceTranslation(data.Position), modelOnHit, 0, blueprintInFlight.GetModelTransform(0));
                Mod.Combat.RemoveProjectile(src.Entity);
                SoundEvent soundEvent = SoundSystem._soundsDictionary["arrow_imp_stone"];
                SoundTrigger.PlaySoundOnPosition(new List<SoundEvent>() { soundEvent }, data.Position);
            }

            src.Entity.TouchFound -= BoltOnHitClient;

        }

        private void SpawnProjectileServer()
        {
            var transform = Agent.GetBonePosition(13);
            var attackStrength = CombatHelper.CalcCrossbowAttackStrength(Agent.Get<HumanAgentData>());
            var projectile = Agent.Get<HumanAgentData>().Inventory.SelectedProjectile;
            Blueprint blueprintInFlight = AssetsHelper.Blueprint(CrossbowSystemConstants.BoltsInFlightBlueprintPath + projectile.Type.BlueprintName);
            float mass = projectile.Type.Mass;
            var realScale = blueprintInFlight.GetModelTransform(0);
            var arrow = CrossbowCombatSystem.ShootBolt(Agent.Id, transform.ReplaceScaling(realScale.Scaling), blueprintInFlight, attackStrength, mass);

            ProjectileData data = new ProjectileData()
            {
                SourceData = Agent.Get<HumanAgentData>(),
                FiredPosition = transform.Translation,
                AgentVelocity = Agent.Velocity,
                Weapon = Agent.Get<HumanAgentData>().Inventory.WeaponEquipped as RangedWeaponInstance,
                Projectile = Agent.Get<HumanAgentData>().Inventory.SelectedProjectile.Type,
            };


            arrow.UserData = data;

            arrow.TouchFound += BoltOnHitServer;

            if (!Agent.GetPlayerData<PlayerData>().IsBot)
            {
                BelroTo.Game.LogicCombat.AgentProjectiles.ShootProjectile(Agent.Player);
            }

            // A server that is not dedicated traces the bolt the same way a client does.
            if (!Sdk.Internals.Game.IsDedicatedServer)
            {
                TraceArrow(arrow);
            }

            // The shooting player is excluded because its own client has already spawned a bolt in
            // SpawnProjectileClient.
            if (Network.IsServer)
            {
                CombatNetworkMessages.ShootProjectile.SendToInitializedClientsExcludeServerAndPlayer(Agent.Player, Agent.Id, transform, 1, attackStrength, mass, projectile.Type.BlueprintName, projectile.Type.ModelName);
            }
        }

        /// <summary>
        /// Dispatches a touch: no entity means terrain, an entity that maps to an agent is an agent
        /// hit, and any other entity is a world object. Unsubscribing afterwards limits each bolt
        /// to one dispatch.
        /// </summary>
        private void BoltOnHitServer(EntityTouchItem srcItem, EntityTouchItem hitItem, EntityTouchFoundData data)
        {
            if (hitItem.Entity == null)
            {
                ArrowOnHitTerrain(srcItem.Entity, data.Position);
            }
            else
            {
                Sdk.Internals.Agent agent = Sdk.Internals.Agent.FromEntity(hitItem.Entity);
                if (agent != null)
                {
                    ArrowOnHitAgent(srcItem.Entity, agent, hitItem.EntityBodyInstance, data.Position);
                }
                else
                {
                    ArrowOnHitEntity(srcItem.Entity, hitItem.Entity, data.Position);
                }
            }

            srcItem.Entity.TouchFound -= BoltOnHitServer;
        }


        #region ARROW HANDLING
        /// <summary>
        /// HitDetected turns every hit handler into a no-op once any of them has marked this bolt.
        /// </summary>
        private void ArrowOnHitTerrain(Entity source, Vector3 position)
        {
            if (source.Get<ProjectileData>().HitDetected)
            {
                return;
            }
            source.Get<ProjectileData>().HitDetected = true;
            Mod.Combat.RemoveProjectile(source);
            BelroTo.Game.LogicCombat.CombatEvents.InvokeAgentShotTerrain(Agent);

            SoundEvent soundEvent = SoundSystem._soundsDictionary["arrow_imp_stone"];
            SoundTrigger.PlaySoundOnPosition(new List<SoundEvent>() { soundEvent }, position);
        }

        private void ArrowOnHitEntity(Entity source, Entity entity, Vector3 position)
        {
            if (source.Get<ProjectileData>().HitDetected)
            {
                return;
            }
            source.Get<ProjectileData>().HitDetected = true;
            Mod.Combat.RemoveProjectile(source);

            // The shot event fires only for entities with at least one body instance.
            if (entity != null && entity.BodyInstanceCount > 0)
            {
                BelroTo.Game.LogicCombat.CombatEvents.InvokeAgentShotEntity(Agent, entity);
            }

            // The sound defaults to dirt. The tree check runs before the stone check, so a body
            // path matching both, such as one containing pine and rock, plays the stone sound.
            var dmgEntitySoundId = "arrow_imp_dirt";
            var bp = entity.GetBodyInstanceBody(0).Path;
            if (bp != null)
            {
                if (bp.Contains(@"tree") || bp.Contains(@"birch") || bp.Contains(@"pine") || bp.Contains(@"bush"))
                {
                    dmgEntitySoundId = "arrow_imp_tree";
                }
                if (bp.Contains(@"rock") || bp.Contains(@"stone"))
                {
                    dmgEntitySoundId = "arrow_imp_stone";
                }
            }

            SoundEvent soundEvent = SoundSystem._soundsDictionary[dmgEntitySoundId];
            SoundTrigger.PlaySoundOnPosition(new List<SoundEvent>() { soundEvent }, position);
        }

        private void ArrowOnHitAgent(Entity source, Sdk.Internals.Agent agent, EntityBodyId bodyId, Vector3 position)
        {
            ProjectileData data = source.Get<ProjectileData>();

            // The gamemode filter runs before HitDetected, so a rejected agent leaves the bolt
            // unmarked.
            if (My.Gamemode.LogicCombat.AgentCanBeHitByAgent != null && !My.Gamemode.LogicCombat.AgentCanBeHitByAgent.Invoke(agent, data.SourceData.Agent))
            {
                return;
            }

            if (data.HitDetected)
            {
                return;
            }

            // invoke Agent Event
            BelroTo.Game.LogicCombat.CombatEvents.InvokeAgentShotAgent(data.SourceData.Agent, agent);

            // Builds a transform at the hit point facing back against the bolt's flight, then
            // overlaps the bolt's first shape with weapon and shield bodies to find a hit that met
            // a shield or weapon.
            OverlapHit overlapHit = default(OverlapHit);
            var tf = new Transform(position);
            Transform tf2 = tf.LookAt(position - source.Position.Forward);
            bool shieldOverlap = World.Scene.Overlap(source.GetBodyInstanceBody(0).GetShape(0), tf2, default(OverlapFlags), PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.WeaponsAndShields, PhysicsQueryFlags.None, 0u, default(Sdk.Internals.PhysicsFilterType)), ref overlapHit);

            if (shieldOverlap)
            {
                DebugMessage.AddAsync($"fake shield impact");

                // The hit is retargeted to the shield's first part if there is one, otherwise to
                // the equipped weapon's first part; with neither, the original body part stays.
                ShieldInstance shield = agent.Get<HumanAgentData>().Inventory.ShieldEquipped;
                if (shield != null && shield.Parts.Count > 0)
                {
                    bodyId = (shield.Parts[0] as SimplePartInstance).BodyId;
                }
                else
                {
                    AbstractWeaponInstance weapon = agent.Get<HumanAgentData>().Inventory.WeaponEquipped;
                    if (weapon != null && weapon.Parts.Count > 0)
                    {
                        bodyId = (weapon.Parts[0] as SimplePartInstance).BodyId;
                    }
                }
            }

            data.HitDetected = true;
            // Both the victim's general combat data and its specific combat's ranged hit processor
            // receive the hit, using the possibly retargeted body id.
            agent.Get<HumanAgentData>().Combat.AgentHitByProjectile(agent, source, bodyId, position);
            agent.Get<HumanAgentData>().Combat.SpecificCombat.RangedHitProcessor.AgentHitByProjectile(source, agent, bodyId, position);
        }

        private static void ArrowExpired()
        {
            _arrow?.SetModelInstanceTransform(0, Transform.Identity);
            _arrow = null;
        }
        #endregion ARROW HANDLING

        #region ARROW TRACING EFFECTS
        private static Entity _arrow = null;
        private static List<Entity> _arrowTrace = new List<Entity>();
        public static void TraceArrow(Entity arrow)
        {
            ClearTraceArrow();
        }

        private static void ClearTraceArrow()
        {
            _arrow = null;
        }

        private static void TraceArrowUpdate()
        {
        }
        #endregion ARROW TRACING EFFECTS
    }
}
