/*
 * Static helpers for spawning and removing world objects: props, agents, projectiles, physics
 * bodies and model-only entities. Each helper creates the object from a blueprint or asset path,
 * then sets its transform and attaches it to World.Scene. The class also holds shared static state
 * (MapName, DayNightVariant), the bit widths used for entity ids, a client-side LOD multiplier
 * update and a signed conversion for Steam ids.
 */
using System;

using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    public static class SuperKludge
    {
        public static string MapName { get; set; }

        public static string DayNightVariant { get; set; }

        #region Procedural Entities and Variable Handling

        /// <summary>
        /// Eleven bits allow ids 0 through 2047; PropIdBits of 16 allow 0 through 65535.
        /// </summary>
        public const int AgentIdBits = 11;
        public const int PlayerIdBits = 11;
        public const int PropIdBits = 16;

        /// <summary>
        /// Builds a one-part model with a single LOD covering distances 0 to 100000, taking its
        /// bounding volume from the mesh.
        /// </summary>
        public static Model CreateModel(Mesh mesh, global::BelroTo.Sdk.Internals.Material material, uint tint = 0xffffffff)
        {
            Model model = new Model();
            model.AddLod(new Vector2(0f, 100000f));
            model.AddPart(0, mesh, material, tint);
            model.BoundingVolume = mesh.BoundingVolume;
            return model;
        }

        /// <summary>
        /// Creates a kinematic projectile that simulates against dynamic, static, terrain, weapon,
        /// shield, hitbox and prop objects. The query filter gets shooterId + 1, so the default -1
        /// becomes 0.
        /// </summary>
        public static Entity SpawnProjectile(Transform transform, Blueprint blueprint, int shooterId = -1)
        {
            Entity entity = blueprint.CreateEntity(BlueprintCreationMode.Default, EntityBodyPhysicsMode.Kinematic, PhysicsHelper.GetObjectInteractions(PhysicsHelper.GetObjectSimFilter(PhysicsObjectFlags.Dynamic | PhysicsObjectFlags.Projectile, PhysicsObjectFlags.Dynamic | PhysicsObjectFlags.Static | PhysicsObjectFlags.Terrain | PhysicsObjectFlags.Weapon | PhysicsObjectFlags.Shield | PhysicsObjectFlags.Hitbox | PhysicsObjectFlags.Prop),
                PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.Projectile, PhysicsQueryFlags.None, (uint)(shooterId + 1), PhysicsFilterType.KeepAll), true));
            entity.Position = transform;
            // Continuous collision detection is enabled, and the scene is assigned last, after
            // position and CCD are set.
            entity.CCD = true;
            entity.Scene = World.Scene;
            return entity;
        }

        public static void UpdateLodFactor()
        {
            if (global::BelroTo.Sdk.Internals.Game.IsDedicatedServer == false && World.View != null)
                World.View.ObjectLodMultiplier = 3f - 2f * ManualConfig.MyConfig.LodDistance;
        }

        public static void PlayAgentAction(Agent a, int channel, AgentAction action, float angle, float speed = 1)
        {
            a.PlayAction(channel, action, AgentActionNetworkMode.Standard, speed);
        }

        /// <summary>
        /// Spawns the prop everywhere, but adds lights only on clients.
        /// </summary>
        public static Prop SpawnProp(Transform t, Blueprint b)
        {
            Prop propInstance = World.SpawnProp(t, b);
            if (Network.IsClient)
            {
                for (int i = 0; i < propInstance.Entity.ModelInstanceCount; i++)
                {
                    Model propModel = propInstance.Entity.GetModelInstanceModel(i);
                    // Each model instance whose path contains "point_light" or "fireplane_01" gets
                    // a point light at that instance's transform, colored from Rgb(255, 100, 100).
                    if (propModel.Path.Contains("point_light") || propModel.Path.Contains("fireplane_01"))
                    {
                        // Falloff ends at 20 when the prop's name contains "point_light_2x",
                        // otherwise at 10.
                        float falloffEnd = Helper.Name(propInstance).Contains("point_light_2x") ? 20 : 10;
                        propInstance.Entity.AddLightInstance(new Light
                        {
                            Type = LightType.Point,
                            Falloff = new Vector2(1f, falloffEnd)

                        }, propInstance.Entity.GetModelInstanceTransform(i), new Rgb(255, 100, 100).ToVector4());
                        // The light update is committed right after each light is added.
                        propInstance.Entity.EndUpdate(EntityUpdateFlags.Light);
                    }
                }
            }
            return propInstance;
        }

        public static Agent SpawnAgent(Transform t, string creature, bool local = false)
        {

            Creature c = Assets.Get<Creature>(creature);

            Agent agentInstance = World.SpawnAgent(t, c, local);

            // The agent faces along the transform's forward vector.
            agentInstance.LookDir = t.Forward;

            return agentInstance;
        }

        public static Agent SpawnFighter(Transform t)
        {
            return SpawnAgent(t, "/mod/characters/newmale/guy_rigged/guy3_skeleton");
        }

        public static Agent SpawnClientFighter(Transform t)
        {
            // Same creature as SpawnFighter, spawned with local set to true.
            return SpawnAgent(t, "/mod/characters/newmale/guy_rigged/guy3_skeleton", true);
        }

        public static Prop SpawnProp(Transform t, string blueprint)
        {
            global::BelroTo.Sdk.Internals.Game.Message("spawnprop" + blueprint, uint.MaxValue);
            return SpawnProp(t, Assets.Get<Blueprint>(blueprint));
        }

        public static string[] GetPropNames()
        {
            // Lists every blueprint under "/" and prefixes each path with "/mod/".
            var assets = Assets.GetMany<Blueprint>("/");
            var propNames = System.Linq.Enumerable.ToList(assets);
            return propNames.ConvertAll(input => "/mod/" + input.Path).ToArray();
        }

        /// <summary>
        /// Always throws after logging the action name at debug level.
        /// </summary>
        public static void PlayAgentAction(Agent agent, int channel, string action)
        {
            Engine.Log(LogType.Debug, "deprecated (action %s)", action);
            throw new Exception("deprecated");
        }

        public static Entity CreateEntityFromPropTemplate(string p, Transform transform, EntityBodyPhysicsMode phy_mode = default(EntityBodyPhysicsMode))
        {
            return CreateEntityFromPropBlueprint(Assets.Get<Blueprint>(p), transform, phy_mode);
        }

        /// <summary>
        /// A null blueprint throws. Props get Prop interactions unless the mode is Kinematic, which
        /// switches to Objects; the default mode is the enum's zero value.
        /// </summary>
        public static Entity CreateEntityFromPropBlueprint(Blueprint b, Transform transform, EntityBodyPhysicsMode phy_mode = default(EntityBodyPhysicsMode))
        {
            if (b == null)
                throw new Exception("Blueprint is null!");



            var interactions = PhysicsHelper.GetObjectInteractions(PhysicsObjectFlags.Prop);
            if (phy_mode == EntityBodyPhysicsMode.Kinematic)
                interactions = PhysicsHelper.GetObjectInteractions(PhysicsObjectFlags.Objects);

            Entity entityInstance = b.CreateEntity(BlueprintCreationMode.Default, phy_mode, interactions);

            // The body update is committed before the transform and scene are assigned.
            entityInstance.EndUpdate(EntityUpdateFlags.Body);

            entityInstance.Position = transform;
            entityInstance.Scene = World.Scene;

            return entityInstance;
        }

        public static Entity CreateBodyFromPropTemplate(string p, Transform transform)
        {
            return CreateBodyFromPropBlueprint(Assets.Get<Blueprint>(p), transform);
        }

        /// <summary>
        /// Creates only the body part of the blueprint, static and with static interactions.
        /// </summary>
        public static Entity CreateBodyFromPropBlueprint(Blueprint b, Transform transform)
        {
            if (b == null)
                throw new Exception("Blueprint is null!");

            Entity bodyInstance = b.CreateEntity(BlueprintCreationMode.Body, EntityBodyPhysicsMode.Static, PhysicsHelper.GetObjectInteractions(PhysicsObjectFlags.Static));
            bodyInstance.EndUpdate(EntityUpdateFlags.Scene);
            bodyInstance.Position = transform;
            bodyInstance.Scene = World.Scene;

            return bodyInstance;
        }

        /// <summary>
        /// Falls back to "/core/default" when no blueprint is given; if that is also missing,
        /// returns a bare Entity with no transform or scene.
        /// </summary>
        public static Entity CreateVisualEntityFromBlueprint(Blueprint b, Transform transform)
        {
            if (b == null)
            {
                b = Assets.TryGet<Blueprint>("/core/default");
            }

            if (b == null)
            {
                return new Entity();
            }

            // Model-only creation with default interactions, so the entity is visual and has no
            // collision setup of its own.
            Entity entityInstance = b.CreateEntity(BlueprintCreationMode.Model, EntityBodyPhysicsMode.Static, default(PhysicsObjectInteractions));
            entityInstance.Position = transform;
            entityInstance.Scene = World.Scene;

            return entityInstance;
        }

        public static Entity CreateVisualEntityFromPropTemplate(string p, Transform transform)
        {
            Entity entityInstance = Assets.Get<Blueprint>(p).CreateEntity(BlueprintCreationMode.Model, EntityBodyPhysicsMode.Static, default(PhysicsObjectInteractions));
            entityInstance.Position = transform;
            entityInstance.Scene = World.Scene;

            return entityInstance;
        }

        /// <summary>
        /// Null or already-disposed entities are ignored, so repeated removal is harmless; the
        /// entity is detached from the scene before being disposed.
        /// </summary>
        public static void RemoveEntity(Entity entity)
        {
            if (entity == null)
                return;

            if (entity.IsDisposed)
                return;

            entity.Scene = null;
            entity.Dispose();
        }

        /// <summary>
        /// Clears bodies, decals, lights and models, then commits all four in one EndUpdate with
        /// combined flags.
        /// </summary>
        public static void ClearEntity(this Entity entity)
        {
            entity.ClearBodyInstances();
            entity.ClearDecalInstances();
            entity.ClearLightInstances();
            entity.ClearModelInstances();
            entity.EndUpdate(EntityUpdateFlags.Body | EntityUpdateFlags.Decal | EntityUpdateFlags.Light | EntityUpdateFlags.Model);
        }


        #endregion

        #region Misc

        /// <summary>
        /// Reinterprets the bits without an overflow check: values above long.MaxValue become
        /// negative (ulong.MaxValue gives -1), and casting back to ulong restores the original.
        /// </summary>
        public static long ProcessSteamId(this ulong steamId)
        {
            return unchecked((Int64)steamId);
        }

        #endregion
    }
}
