/*
 * Fires a bow arrow when an attack is released and resolves what the arrow hits. StartReleasing
 * spawns the authoritative arrow on a non-client, or a local visual arrow on a client. It then
 * plays the release animation and sets the action. Each arrow carries a ProjectileData as user
 * data and a touch handler, and the handler sorts hits into terrain, agent and other-entity paths.
 * The HitDetected flag on ProjectileData keeps an arrow from being resolved twice. Update returns
 * the agent to idle once the release animation completes, if idle is the intended action.
 */
using BelroTo.Sdk.Internals;
using System.Collections.Generic;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat;
using BelroTo.Sdk.Internals.Network;
using CombatNetworkMessages = BelroTo.Mod.CombatNetworkMessages;
using ModCombat = BelroTo.Mod.Combat;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat.ActionHandlers {
    internal class BowAttackReleaseHandler : AbstractBowCombatActionHandler {
        private static Entity _arrow;
        

        public BowAttackReleaseHandler(AbstractCombatSystem combatSystem) : base(combatSystem) {
        }

        /// <summary>
        /// Until Progress reaches 1 nothing happens. After that, movement speed is held at half,
        /// and the handler hands over to idle only when idle is the intended next action; otherwise
        /// it stays in release.
        /// </summary>
        public override void Update(float time) {
            if (Progress >= 1f) {
                SetSpeedModifier(0.5f);
                if (IntendedAction == CombatAction.Idle) {
                    IdleHandler.SetIdle();
                }
            }
        }

        /// <summary>
        /// The arrow visual held on the bow is removed first, so the nocked arrow and the fired one
        /// never show together. The animation speed comes from the agent's bow attack speed.
        /// </summary>
        public void StartReleasing() {
            Agent.Get<HumanAgentData>().Combat.BowCombat?.RemoveArrowVisual();

            // Offline and server instances both take the server path, because only a client sees
            // Network.IsClient as true.
            if (!Network.IsClient) {
                SpawnProjectileServer();
            } else {
                SpawnProjectileClient();
            }

            Agent.PlayAction(1, WeaponSystem.AttackRelease, AgentActionNetworkMode.NetworkSpreadToClients,
                CombatHelper.CalcBowAttackSpeed(Agent.Get<HumanAgentData>()), 1f);
            
            Action = CombatAction.AttackRelease;
        }

        public override void OnActionChangedNetwork() {
            Agent.Get<HumanAgentData>().Combat.BowCombat?.RemoveArrowVisual();
        }

        /// <summary>
        /// Builds a local arrow on a client, with the same setup as the server path but only three
        /// quarters of the projectile type's mass; a mass of 0.2 becomes 0.15. Its touch handler
        /// only leaves visuals, since ArrowtOnHitClient applies no damage.
        /// </summary>
        void SpawnProjectileClient() {
            var position = Agent.GetBonePosition(8);
            var power = CombatHelper.CalcBowAttackStrength(Agent.Get<HumanAgentData>());
            var projectile = Agent.Get<HumanAgentData>().Inventory.SelectedProjectile;
            var mass = projectile.Type.Mass * 0.75f;
            var blueprint = AssetsHelper.Blueprint(BowSystemConstants.ArrowsInFlightBlueprintPath + projectile.Type.BlueprintName);
            var arrow = BowCombatSystem.ShootArrow(Agent.Id, position, blueprint, power,mass);
            var projectileData = new ProjectileData {
                SourceData = Agent.Get<HumanAgentData>(),
                FiredPosition = position.Translation,
                AgentVelocity = Agent.Velocity,
                Weapon = Agent.Get<HumanAgentData>().Inventory.WeaponEquipped as RangedWeaponInstance,
                Projectile = Agent.Get<HumanAgentData>().Inventory.SelectedProjectile.Type,
            };
            arrow.UserData = projectileData;
            TraceArrow(arrow);
            arrow.TouchFound += ArrowtOnHitClient;
        }

        /// <summary>
        /// The handler unsubscribes on the first touch it gets, whatever was hit. If the touched
        /// entity belongs to an agent, the arrow is simply removed. Any other touch leaves a stuck
        /// arrow model built from the shooter's currently selected projectile, and always plays the
        /// stone impact sound at the contact point.
        /// </summary>
        void ArrowtOnHitClient(EntityTouchItem src, EntityTouchItem dst,EntityTouchFoundData data) {
            if(dst.Entity != null&& Agent.FromEntity(dst.Entity) != null) {
                ModCombat.RemoveProjectile(src.Entity);
                src.Entity.TouchFound -= ArrowtOnHitClient;
                return;
            }
            var projectile = Agent.Get<HumanAgentData>().Inventory.SelectedProjectile;
            Model model = AssetsHelper.Model(BowSystemConstants.ArrowsModelPath + projectile.Type.ModelName);
            var blue = AssetsHelper.Blueprint(BowSystemConstants.ArrowsInFlightBlueprintPath + projectile.Type.BlueprintName);
            ModCombat.SpawnProjectileModel(src.Entity.Position.TranslateForward(blue.GetModelTransform(0).Translation), model,1, blue.GetModelTransform(0));
            ModCombat.RemoveProjectile(src.Entity);
            var sound = SoundSystem._soundsDictionary["arrow_imp_stone"];
            SoundTrigger.PlaySoundOnPosition(new List<SoundEvent>() { sound }, data.Position);
            src.Entity.TouchFound -= ArrowtOnHitClient;
        }

        /// <summary>
        /// Spawns the authoritative arrow at bone 8 with full mass and subscribes the server hit
        /// handler. Shots by players other than bots are recorded. A server also tells the other
        /// initialized clients to spawn the arrow, leaving out the shooter's own player, who
        /// already spawned a local one.
        /// </summary>
        void SpawnProjectileServer() {
            var position = Agent.GetBonePosition(8);
            var power = CombatHelper.CalcBowAttackStrength(Agent.Get<HumanAgentData>());
            var projectile = Agent.Get<HumanAgentData>().Inventory.SelectedProjectile;
            var blueprint = AssetsHelper.Blueprint(BowSystemConstants.ArrowsInFlightBlueprintPath + projectile.Type.BlueprintName);
            var mass = projectile.Type.Mass;
            var arrow = BowCombatSystem.ShootArrow(Agent.Id, position, blueprint, power, mass);
            var projectileData = new ProjectileData {
                SourceData = Agent.Get<HumanAgentData>(),
                FiredPosition = position.Translation,
                AgentVelocity = Agent.Velocity,
                Weapon = Agent.Get<HumanAgentData>().Inventory.WeaponEquipped as RangedWeaponInstance,
                Projectile = Agent.Get<HumanAgentData>().Inventory.SelectedProjectile.Type,
            };
            arrow.UserData = projectileData;
            arrow.TouchFound += ArrowOnHitServer;

            if (!Agent.GetPlayerData<PlayerData>().IsBot)
                BelroTo.Game.LogicCombat.AgentProjectiles.ShootProjectile(Agent.Player);

            if (Network.IsServer) {
                CombatNetworkMessages.ShootProjectile.SendToInitializedClientsExcludeServerAndPlayer(Agent.Player,Agent.Id, position, 0, power,mass, projectile.Type.BlueprintName,projectile.Type.ModelName);
            }

            if (!Game.IsDedicatedServer) {
                TraceArrow(arrow);
            }
        }

        /// <summary>
        /// A touch with no entity counts as terrain. A touch on an agent other than the shooter
        /// goes to ArrowOnHitAgent, and the handler unsubscribes only if that call set HitDetected.
        /// A hit refused by the game mode's filter therefore leaves the arrow free to hit something
        /// else. Touching the shooter is ignored and keeps the subscription. Any other entity ends
        /// the flight.
        /// </summary>
        void ArrowOnHitServer(EntityTouchItem srcItem, EntityTouchItem hitItem, EntityTouchFoundData data) {
            if (hitItem.Entity == null) {
                ArrowOnHitTerrain(srcItem.Entity, data.Position);
                srcItem.Entity.TouchFound -= ArrowOnHitServer;
            } else {
                var agent = Agent.FromEntity(hitItem.Entity);
                if (agent != null) {
                    var projectileData = srcItem.Entity.Get<ProjectileData>();
                    if (agent != projectileData.SourceData.Agent) {
                        ArrowOnHitAgent(srcItem.Entity, agent, hitItem.EntityBodyInstance, data.Position);
                        if (projectileData.HitDetected) {
                            srcItem.Entity.TouchFound -= ArrowOnHitServer;
                        }
                    }
                } else {
                    ArrowOnHitEntity(srcItem.Entity, hitItem.Entity, data.Position);
                    srcItem.Entity.TouchFound -= ArrowOnHitServer;
                }
            }
        }

        /// <summary>
        /// The HitDetected guard makes a repeated touch on the same arrow a no-op. The flight
        /// entity is removed, and a non-dedicated instance leaves a static model keeping the
        /// arrow's orientation, moved to the contact point and pushed forward by the blueprint's
        /// first model offset.
        /// </summary>
        void ArrowOnHitTerrain(Entity source, Vector3 position) {
            var projectileData = source.Get<ProjectileData>();
            if (projectileData.HitDetected) {
                return;
            }
            projectileData.HitDetected = true;
            BelroTo.Game.LogicCombat.CombatEvents.InvokeAgentShotTerrain(Agent);
            var projectile = Agent.Get<HumanAgentData>().Inventory.SelectedProjectile;
            var model = AssetsHelper.Model(BowSystemConstants.ArrowsModelPath + projectile.Type.ModelName);
            var blue = AssetsHelper.Blueprint(BowSystemConstants.ArrowsInFlightBlueprintPath + projectile.Type.BlueprintName);
            ModCombat.RemoveProjectile(source);

            if (!Game.IsDedicatedServer) {
                var bluratransform = blue.GetModelTransform(0);
                var transform = source.Position;
                transform = transform.ReplaceTranslation(position);
                ModCombat.SpawnProjectileModel(transform.TranslateForward(bluratransform.Translation),model,1,bluratransform);
            }
        }

        /// <summary>
        /// The entity event is raised only for entities with physics bodies. Removal and the stuck
        /// model happen before the disposal check, so a disposed target skips only the impact
        /// sound.
        /// </summary>
        void ArrowOnHitEntity(Entity arrow, Entity entity, Vector3 position) {
            var projectileData = arrow.Get<ProjectileData>();
            if (projectileData.HitDetected) {
                return;
            }
            if (entity != null && entity.BodyInstanceCount > 0) {
                BelroTo.Game.LogicCombat.CombatEvents.InvokeAgentShotEntity(Agent, entity);
            }
            projectileData.HitDetected = true;
            ModCombat.RemoveProjectile(arrow);
            var projectile = Agent.Get<HumanAgentData>().Inventory.SelectedProjectile;
            var blue = AssetsHelper.Blueprint(BowSystemConstants.ArrowsInFlightBlueprintPath + projectile.Type.BlueprintName);
            var model = AssetsHelper.Model(BowSystemConstants.ArrowsModelPath + projectile.Type.ModelName);

            if (!Game.IsDedicatedServer) {
                var blutransform = blue.GetModelTransform(0);
                var transform = arrow.Position;
                transform = transform.ReplaceTranslation(position);
                ModCombat.SpawnProjectileModel(transform.TranslateForward(blutransform.Translation),model,1,blutransform);
            }

            // The sound defaults to dirt. The first body's asset path can switch it to tree or to
            // stone, and the stone check comes second, so a path containing both "pine" and "rock"
            // plays the stone sound.
            string sound = "arrow_imp_dirt";
            if (entity.IsDisposed) {
                return;
            }
            var assetPath = entity.GetBodyInstanceBody(0).Path;
            if (assetPath != null) {
                if (assetPath.Contains("tree") || assetPath.Contains("birch") || assetPath.Contains("pine") || assetPath.Contains("bush"))
                    sound = "arrow_imp_tree";
                if (assetPath.Contains("rock") || assetPath.Contains("stone"))
                    sound = "arrow_imp_stone";
            }
            SoundEvent soundEvent = SoundSystem._soundsDictionary[sound];
            SoundTrigger.PlaySoundOnPosition(new List<SoundEvent>() {soundEvent}, position);

        }

        /// <summary>
        /// The game mode filter runs before the HitDetected guard, so a refused hit leaves the flag
        /// unset and the arrow stays live.
        /// </summary>
        void ArrowOnHitAgent(Entity source, Agent agent, EntityBodyId bodyId, Vector3 position) {
            var projectileData = source.Get<ProjectileData>();
            if (My.Gamemode.LogicCombat.AgentCanBeHitByAgent != null) {
                var canBeHit = My.Gamemode.LogicCombat.AgentCanBeHitByAgent(agent, projectileData.SourceData.Agent);
                if (!canBeHit) {
                    return;
                }
            }

            if (projectileData.HitDetected) {
                return;
            }
            BelroTo.Game.LogicCombat.CombatEvents.InvokeAgentShotAgent(projectileData.SourceData.Agent,agent);

            // An overlap test of the arrow's first shape against weapons and shields checks
            // whether the hit should land on gear instead of the body. The shape is placed at the
            // contact point and turned to face one unit back along the arrow's forward direction.
            OverlapHit hitinfo = default(OverlapHit);
            var transform = new Transform(position);
            var newtransform = transform.LookAt(position - source.Position.Forward);
            var overlap = World.Scene.Overlap(source.GetBodyInstanceBody(0).GetShape(0),
                newtransform, 0, PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.WeaponsAndShields,
                    PhysicsQueryFlags.None, 0, PhysicsFilterType.StaticDoubleSided),
                ref hitinfo);
            // When gear overlaps, the hit body becomes the first part of the victim's shield, or
            // else of its equipped weapon. If neither has parts, the original body id is kept.
            if (overlap) {
                DebugMessage.AddAsync("fake shield impact");
                var shield = agent.Get<HumanAgentData>().Inventory.ShieldEquipped;
                if (shield != null && shield.Parts.Count > 0) {
                    bodyId = ((SimplePartInstance)shield.Parts[0]).BodyId;
                } else {
                    var weapon = agent.Get<HumanAgentData>().Inventory.WeaponEquipped;
                    if (weapon != null && weapon.Parts.Count > 0) {
                        bodyId = ((SimplePartInstance)weapon.Parts[0]).BodyId;
                    }
                }
                
            }

            // The flag is set before the victim is notified, so touches fired during that
            // processing see the arrow as already resolved.
            projectileData.HitDetected = true;
            agent.Get<HumanAgentData>().Combat.AgentHitByProjectile(agent, source, bodyId, position);

            // A stuck arrow model is left on the victim only in online modes and never on a
            // dedicated server. The victim's ranged hit processor then runs in every mode.
            if (!Gamemode.ModeIsOffline()) {
                var projectile = Agent.Get<HumanAgentData>().Inventory.SelectedProjectile;
                var model = AssetsHelper.Model(BowSystemConstants.ArrowsModelPath + projectile.Type.ModelName);
                var blue = AssetsHelper.Blueprint(BowSystemConstants.ArrowsInFlightBlueprintPath + projectile.Type.BlueprintName);

                if (!Game.IsDedicatedServer) {
                    var bluratransform = blue.GetModelTransform(0);
                    transform = source.Position;
                    transform = transform.ReplaceTranslation(position);
                    ModCombat.SpawnProjectileModel(transform.TranslateForward(bluratransform.Translation),model,1,bluratransform);
                }
            }

            agent.Get<HumanAgentData>().Combat.SpecificCombat.RangedHitProcessor.AgentHitByProjectile(source,
                agent, bodyId, position);
        }

        static BowAttackReleaseHandler() {
        }

        private static void TraceArrow(Entity arrow) {
            ClearTraceArrow();
        }

        private static void ClearTraceArrow() {
            _arrow?.SetModelInstanceTransform(0,Transform.Identity);
            _arrow = null;
            Camera.CameraOverride = null;
        }

        private static void TraceArrowUpdate() {
            
        }
    }
}
