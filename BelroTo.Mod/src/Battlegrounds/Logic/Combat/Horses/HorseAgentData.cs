/*
 * Per-horse state (mount state, rider, velocities and a movement logic object) plus a factory that
 * builds a horse agent in the world. SpawnHorse creates the agent and this data object, attaches
 * the data as the agent's UserData, and calls AssignAgent so MovementLogic exists. Only then does
 * it fill in the logic's Shape, DebuggingModel and ObstaclesFilter, so that call order must be
 * kept. The horse gets a brown model, a kinematic capsule collider and a yellow wireframe of the
 * same capsule. Mount records a rider and moves to Mounting.
 */
using System;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Horses
{
    internal class HorseAgentData : AgentData
    {
        /// <summary>
        /// Loaded once when the class is first touched and shared by every spawned horse, as is
        /// DefaultModel below.
        /// </summary>
        public static readonly Creature HorseCreature =
            Assets.Get<Creature>("/mod/characters/creatures/horses/Horse");

        public static readonly Model DefaultModel =
            Assets.Get<Model>("/mod/characters/creatures/horses/Models/Horse Brown");

        public HorseMovementLogic MovementLogic;

        public MountedState MountedState { get; set; }
        public Agent Rider { get; set; }
        public Vector3 Velocity { get; set; }
        public float ForwardVelocity { get; set; }

        /// <summary>
        /// Throws if a rider is already set, so a horse holds at most one rider. The state becomes
        /// Mounting rather than Mounted, and the rider's own movement physics is turned off.
        /// </summary>
        public void Mount(Agent agent)
        {
            if (Rider != null)
                throw new Exception("Tried to mount horse with someone on it");

            MountedState = MountedState.Mounting;
            Rider = agent;
            Rider.MovementPhysics = false;
        }

        public void Unmount()
        {
            if (MountedState != MountedState.Mounted)
                throw new Exception("Tried to unmount from state: " + MountedState);
        }

        public override void AssignAgent(Agent agent)
        {
            base.AssignAgent(agent);
            // Each assignment creates a fresh HorseMovementLogic. SpawnHorse relies on this object
            // existing before it writes Shape, DebuggingModel and ObstaclesFilter.
            MovementLogic = new HorseMovementLogic();
        }

        public static Agent SpawnHorse(Transform position)
        {
            /*Instance config*/
            float horseColliderRadius = 0.5f;
            // The capsule ends are 1.35 apart along one axis (-0.55 to 0.8). The radius is reused
            // as the offset on the third axis. The collider and the debug mesh both take these
            // values, so the wireframe matches the collider exactly.
            var horseCapsulePointA = new Vector3(0, -0.55f, horseColliderRadius);
            var horseCapsulePointB = new Vector3(0, 0.8f, horseColliderRadius);
            var wireframeMaterial = Assets.Get<Material>("/mod/x-misc/wireframe");
            /*Instance config*/

            var agent = World.SpawnAgent(position, HorseCreature);
            HorseAgentData horseAgentData = new HorseAgentData();
            horseAgentData.AssignAgent(agent);

            // Other code reaches this HorseAgentData through the agent's UserData.
            agent.UserData = horseAgentData;

            // Turns off the agent's built-in movement physics, the same step Mount applies to a
            // rider.
            agent.MovementPhysics = false;

            agent.Entity.AddAnimatedModelInstance(DefaultModel);
            agent.Entity.EndUpdate(EntityUpdateFlags.AnimatedModels);

            //Create horse collider based on capsule shape

            var horseColliderCapsuleGeometry =
                new CapsuleGeometry(horseColliderRadius, horseCapsulePointA, horseCapsulePointB);

            // The shape is kept on the movement logic and is also added to the body below, so both
            // use the same capsule geometry.
            horseAgentData.MovementLogic.Shape = new Shape(horseColliderCapsuleGeometry, true);
            horseAgentData.MovementLogic.Shape.EndUpdate(ShapeUpdateFlags.Material);

            // The collider body holds the capsule with the default physics material, and its mass
            // is committed after the part is added.
            var horseColliderBody = new Body();
            horseColliderBody.AddPart(horseAgentData.MovementLogic.Shape,
                Assets.Get<PhysicsMaterial>("/core/default"));
            horseColliderBody.EndUpdate(BodyUpdateFlags.Mass);

            //Create wireframe for easier debug
            horseAgentData.MovementLogic.DebuggingModel = new Model();
            // A LOD range from 0 to float.MaxValue keeps the wireframe visible at any distance.
            horseAgentData.MovementLogic.DebuggingModel.AddLod(new Vector2(0f, float.MaxValue));
            horseAgentData.MovementLogic.DebuggingModel.AddPart(0,
                MeshHelper.CreateCapsuleMeshShape(horseCapsulePointA, horseCapsulePointB, horseColliderRadius,
                    GuiColor.Yellow.Value), wireframeMaterial);
            horseAgentData.MovementLogic.DebuggingModel.EndUpdate(ModelUpdateFlags.Material);


            agent.Entity.AddAnimatedModelInstance(horseAgentData.MovementLogic.DebuggingModel);
            // The collider is attached as a kinematic body. Its interactions are built from the
            // Agent flag and agent.Id + 1.
            agent.Entity.AddAnimatedBodyInstance(horseColliderBody, -1, Transform.Identity,
                EntityBodyPhysicsMode.Kinematic,
                PhysicsHelper.GetObjectInteractions(PhysicsObjectFlags.Agent, (uint) (agent.Id + 1), false));

            // The debug model and the collider body are committed together in one EndUpdate.
            agent.Entity.EndUpdate(EntityUpdateFlags.AnimatedModels | EntityUpdateFlags.Body);

            // Uses the same agent.Id + 1 value as the collider interactions above. The melee
            // sweeps pass agent.Id + 1 in the same position.
            var obstaclesFilter = PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.ObjectsAndTerrain,
                PhysicsQueryFlags.None, (uint) (agent.Id + 1));
            horseAgentData.MovementLogic.ObstaclesFilter = obstaclesFilter;

            return agent;
        }
    }
}
