using System;
using System.Runtime.CompilerServices;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Sdk.Internals
{
    public delegate void AgentEventHandler(Agent sender);
    public delegate void AgentActionChangedEventHandler(Agent sender, int channel, AgentAction action);

    /// <summary>
    /// Unlike assets, agent calls are keyed by Id rather than Ptr, so the engine resolves the agent
    /// on every call.
    /// </summary>
    public class Agent : GameObject
    {
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern Agent INTL_FromEntity(IntPtr entityPtr);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern void INTL_Remove(int agentId, bool keepEntity);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern void INTL_Die(int agentId);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern bool INTL_GetIsLocal(int agentId);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern Player INTL_GetPlayer(int agentId);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern void INTL_SetPlayer(int agentId, int playerId);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern Transform INTL_GetPosition(int agentId);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern void INTL_SetPosition(int agentId, ref Transform transform);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern Transform INTL_GetUserTransform(int agentId);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern void INTL_SetUserTransform(int agentId, ref Transform transform);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern Vector3 INTL_GetMovementDir(int agentId);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern void INTL_SetMovementDir(int agentId, ref Vector3 dir);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern Vector3 INTL_GetLookDir(int agentId);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern void INTL_SetLookDir(int agentId, ref Vector3 dir);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern Vector3 INTL_GetVelocity(int agentId);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern void INTL_SetVelocity(int agentId, ref Vector3 value);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern Vector3 INTL_GetClientPosition(int agentId);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern Vector3 INTL_GetClientVelocity(int agentId);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern PhysicsFilter INTL_GetMovementPhysicsFilter(int agentId);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern void INTL_SetMovementPhysicsFilter(int agentId, ref PhysicsFilter value);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern bool INTL_IsAlive(int agentId);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern Transform INTL_GetBonePosition(int agentId, int bone);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern bool INTL_PlayAction(int agentId, int channel, IntPtr actionPtr, AgentActionNetworkMode networkMode, float speed, float weight, float progress);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern bool INTL_CancelAction(int agentId, int channel, byte priority, AgentActionNetworkMode networkMode);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern AgentAction INTL_GetAction(int agentId, int channel);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern float INTL_GetActionProgress(int agentId, int channel);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern void INTL_SetActionProgress(int agentId, int channel, float value);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern float INTL_GetActionSpeed(int agentId, int channel);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern void INTL_SetActionSpeed(int agentId, int channel, float speed);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern bool INTL_GetMovementPhysics(int agentId);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern void INTL_SetMovementPhysics(int agentId, bool value);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern bool INTL_GetIsOnGround(int agentId);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern PhysicsMaterial INTL_GetGroundMaterial(int agentId);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern Vector3 INTL_GetGroundNormal(int agentId);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern Entity INTL_GetEntity(int agentId);

        #region Static Methods
        /// <summary>
        /// GetPtrOrThrow makes a released entity fail here on the managed side instead of reaching
        /// the engine.
        /// </summary>
        static public Agent FromEntity(Entity entity)
        {
            return INTL_FromEntity(entity.GetPtrOrThrow());
        }

        #endregion Static Methods

        #region Events

        public event AgentActionChangedEventHandler ActionChanged;
        public event AgentEventHandler Died;
        public event AgentEventHandler Removed;

        /// <summary>
        /// These handlers have no managed callers; they are private, so only the engine invokes
        /// them to raise the events.
        /// </summary>
        private void OnActionChanged(int channel, AgentAction action)
        {
            // The null conditional invoke keeps an agent with no subscribers from throwing.
            ActionChanged?.Invoke(this, channel, action);
        }

        private void OnDied()
        {
            Died?.Invoke(this);
        }

        private void OnRemoved()
        {
            Removed?.Invoke(this);
        }

        #endregion Events

        /// <summary>
        ///     Remove the agent from the environment.
        ///     This will also remove any associated entities and call Removed event.
        /// </summary>
        /// <param name="keepEntity">Should be the entity kept at alive or removed?</param>
        public void Remove(bool keepEntity = false)
        {
            INTL_Remove(Id, keepEntity);
        }

        /// <summary>
        ///     This will set the agent to die and cause event Died to be called.
        /// </summary>
        public void Die()
        {
            INTL_Die(Id);
        }

        /// <summary>
        ///     Is the agent on the current machine.
        ///     Agents are netowrked from the server(s) to clients.
        ///     If is false, the agent is a representation of an another player on some other machine.
        /// </summary>
        public bool IsLocal
        {
            get { return INTL_GetIsLocal(Id); }
        }

        /// <summary>
        ///     User attached the the agent, which is being updated.
        /// </summary>
        public Player Player
        {
            get { return INTL_GetPlayer(Id); }
            // A null player is sent as -1, which detaches the agent from any player.
            set { INTL_SetPlayer(Id, value == null ? -1 : value.Id); }
        }

        /// <summary>
        ///     Agent's transform in local space.
        /// </summary>
        public Transform Position
        {
            get { return INTL_GetPosition(Id); }
            set { INTL_SetPosition(Id, ref value); }
        }

        /// <summary>
        ///     User defined transform attached to agent.
        ///     It is not synchronized between server and client, this will be kept on default value in the clients.
        /// </summary>
        public Transform UserTransform
        {
            get { return INTL_GetUserTransform(Id); }
            set { INTL_SetUserTransform(Id, ref value); }
        }

        /// <summary>
        ///     Normalized movement direction, zero if idle.
        /// </summary>
        public Vector3 MovementDir
        {
            get { return INTL_GetMovementDir(Id); }
            set { INTL_SetMovementDir(Id, ref value); }
        }

        /// <summary>
        ///     Normalized direction the agent is looking at, zero to keep direction unchanged.
        /// </summary>
        public Vector3 LookDir
        {
            get { return INTL_GetLookDir(Id); }
            set { INTL_SetLookDir(Id, ref value); }
        }

        public PhysicsFilter MovementPhysicsFilter
        {
            get { return INTL_GetMovementPhysicsFilter(Id); }
            set { INTL_SetMovementPhysicsFilter(Id, ref value); }
        }

        /// <summary>
        ///     Is the agent alive?
        /// </summary>
        public bool IsAlive
        {
            get { return INTL_IsAlive(Id); }
        }

        /// <summary>
        /// Derived from IsAlive, so it costs the same engine call and can never disagree with it.
        /// </summary>
        public bool IsDead
        {
            get { return !IsAlive; }
        }

        /// <param name="bone">If negative, return the agent's original position.</param>
        public Transform GetBonePosition(int bone)
        {
            return INTL_GetBonePosition(Id, bone);
        }

        /// <summary>
        ///     If all channels are none, play animation from main channel 0.
        /// </summary>
        /// <param name="speed">Speed multiplier of the animation. Zero or negative values are not allowed.</param>
        /// <param name="weight">Blend weight affecting to calculation of animation. Zero or negative values are not allowed.</param>
        /// <param name="progress">Current progress within the execution. Negative values may be used to skip fading.</param>
        public bool PlayAction(int channel, AgentAction action, AgentActionNetworkMode networkMode = AgentActionNetworkMode.Inherit, float speed = 1.0f, float weight = 1.0f, float progress = 0.0f)
        {
            // A null action throws NullReferenceException before any engine call.
            return INTL_PlayAction(Id, channel, action.GetPtrOrThrow(), networkMode, speed, weight, progress);
        }

        /// <param name="networkMode">
        ///     AgentActionNetworkMode.None means the action is canceled instantly on client side, 
        ///     prediction for the audience.
        /// </param>
        public bool CancelAction(int channel, byte priority = 255, AgentActionNetworkMode networkMode = AgentActionNetworkMode.Replication)
        {
            return INTL_CancelAction(Id, channel, priority, networkMode);
        }

        /// <summary>
        ///     Return agent action currently playing in given channel.
        /// </summary>
        public AgentAction GetAction(int channel)
        {
            return INTL_GetAction(Id, channel);
        }

        public float GetActionProgress(int channel)
        {
            return INTL_GetActionProgress(Id, channel);
        }

        public void SetActionProgress(int channel, float value)
        {
            INTL_SetActionProgress(Id, channel, value);
        }

        /// <remarks>Default speed is 1.</remarks>
        public float GetActionSpeed(int channel)
        {
            return INTL_GetActionSpeed(Id, channel);
        }

        /// <param name="speed">Speed multiplier of the animation. Value must be greater than zero.</param>
        public void SetActionSpeed(int channel, float speed)
        {
            // Zero is rejected as well as negatives, so 0.0001 is the kind of smallest value that
            // passes; NaN passes as well.
            if (speed <= 0.0f)
                throw new ArgumentOutOfRangeException(nameof(speed));
            INTL_SetActionSpeed(Id, channel, speed);
        }

        /// <summary>
        ///     Is the agent supposed to be attached to simulated physics world.
        /// </summary>
        public bool MovementPhysics
        {
            get { return INTL_GetMovementPhysics(Id); }
            set { INTL_SetMovementPhysics(Id, value); }
        }

        /// <summary>
        ///     Is the agent within character controller's physics range.
        ///     E.g. the ground is near enough.
        /// </summary>
        public bool IsOnGround
        {
            get { return INTL_GetIsOnGround(Id); }
        }

        /// <summary>
        ///     Surface material of the ground, where the agent is standing.
        ///     May be null if the surface is rendered but not attached to physics world.
        /// </summary>
        public PhysicsMaterial GroundMaterial
        {
            get { return INTL_GetGroundMaterial(Id); }
        }

        public Vector3 GroundNormal
        {
            get { return INTL_GetGroundNormal(Id); }
        }

        /// <summary>
        ///     Impulse which bounces the agent.
        /// </summary>
        public Vector3 Velocity
        {
            get { return INTL_GetVelocity(Id); }
            set { INTL_SetVelocity(Id, ref value); }
        }

        // Entity's transform is set in the engine where it's created, do not allow to make changes...
        public Entity Entity
        {
            get { return INTL_GetEntity(Id); }
        }

        /// <summary>
        /// ClientPosition and ClientVelocity have no setters; they can only be read from the
        /// engine.
        /// </summary>
        public Vector3 ClientPosition
        {
            get { return INTL_GetClientPosition(Id); }
        }

        public Vector3 ClientVelocity
        {
            get { return INTL_GetClientVelocity(Id); }
        }
    }
}
