/*
 * Presents the engine's single game world as a static facade: each public member forwards to an
 * internal call, and each private On* method raises the matching static event. Agents, local
 * agents and props are walked by enumerator classes that hold an integer id starting at -1. Each
 * MoveNext passes that id by reference to an internal iterate call, which advances it in place,
 * and Current then looks the object up again by that id. The enumerable classes hold no state and
 * create a fresh enumerator per GetEnumerator call, so separate loops over the same collection
 * never share a cursor.
 */
using BelroTo.Sdk.Internals.Network;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
    /// <summary>
    /// Walks agents by id; the engine advances _id in place and returns false when no agent
    /// remains.
    /// </summary>
    public class AgentEnumerator : IEnumerator<Agent>
    {
        /// <summary>
        /// Starting at -1 lets the first MoveNext ask the engine for the first id; Reset returns
        /// here.
        /// </summary>
        int _id = -1;

        /// <summary>
        /// Dispose has nothing to release, because the enumerator holds only an int id and no
        /// native handle.
        /// </summary>
        public void Dispose()
        {
            
        }

        /// <summary>
        /// Each read of Current looks the agent up again by id rather than caching it.
        /// </summary>
        public Agent Current => World.GetAgentById(_id);

        /// <summary>
        /// The non-generic Current forwards to the typed one, so it performs the same fresh lookup
        /// on every read.
        /// </summary>
        object System.Collections.IEnumerator.Current => Current;        
        
        public void Reset()
        {
            _id = -1;
        }

        /// <summary>
        /// Before the first call here, _id is still -1, so reading Current at that point looks up
        /// id -1.
        /// </summary>
        public bool MoveNext()
        {
            // Passing _id by ref lets the engine write the next id straight into the field; the
            // bool result alone decides whether foreach keeps going.
            return World.INTL_IterateAgent(ref _id);
        }
    }

    public class AgentEnumerable : IEnumerable<Agent>
    {
        /// <summary>
        /// Each call builds a new enumerator starting at -1, so the shared instance returned by
        /// World.Agents can back any number of separate loops.
        /// </summary>
        public IEnumerator<Agent> GetEnumerator() => new AgentEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Same id walk as AgentEnumerator, but over local agents through the separate local lookup.
    /// </summary>
    public class LocalAgentEnumerator : IEnumerator<Agent>
    {
        int _id = -1;

        public void Dispose()
        {

        }

        /// <summary>
        /// Ids produced by the local iterate call are resolved through the local lookup, not
        /// GetAgentById, so the two agent walks never mix their lookups.
        /// </summary>
        public Agent Current => World.GetLocalAgentById(_id);

        object System.Collections.IEnumerator.Current => Current;

        public void Reset()
        {
            _id = -1;
        }

        public bool MoveNext()
        {
            // The local walk uses its own engine call, so its cursor is independent of
            // AgentEnumerator's even though both start at -1.
            return World.INTL_IterateLocalAgent(ref _id);
        }
    }

    public class LocalAgentEnumerable : IEnumerable<Agent>
    {
        public IEnumerator<Agent> GetEnumerator() => new LocalAgentEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Same id walk as the agent enumerators, applied to props.
    /// </summary>
    public class PropEnumerator : IEnumerator<Prop>
    {
        int _id = -1;

        public void Dispose()
        {            
        }

        /// <summary>
        /// Each read resolves the prop through World.GetPropById, so a prop removed mid-walk is
        /// looked up again rather than held from an earlier read.
        /// </summary>
        public Prop Current => World.GetPropById(_id);       

        object System.Collections.IEnumerator.Current => Current;

        public void Reset()
        {
            _id = -1;
        }

        public bool MoveNext()
        {
            // The engine advances the prop id in place, exactly as the agent walks do.
            return World.INTL_IterateProp(ref _id);
        }
    }

    public class PropEnumerable : IEnumerable<Prop>
    {
        /// <summary>
        /// A fresh PropEnumerator per call keeps nested or repeated loops over World.Props from
        /// interfering.
        /// </summary>
        public IEnumerator<Prop> GetEnumerator() => new PropEnumerator();       

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Static entry point to the single game world: time, spawning, lookups and the events raised
    /// by the engine.
    /// </summary>
    public static class World
    {
        /*
         * 
         *  Internal calls
         *  
         */
        #region INTERNAL_CALLS
        #region Functions
        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_Create(ref Vector3 minBound, ref Vector3 maxBound);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_Clear();

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_ClearAgents();

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_ClearProps();

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern double INTL_GetTime();

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern Agent INTL_SpawnAgent(ref Transform transform, System.IntPtr creaturePtr, bool local);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern Prop INTL_SpawnProp(ref Transform transform, System.IntPtr blueprintPtr);
        #endregion

        #region Properties
        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern Window INTL_GetWindow();

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern float INTL_GetTimeScale();

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_SetTimeScale(float value);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern Agent INTL_GetAgentById(int id);

        [MethodImpl(MethodImplOptions.InternalCall)]
        internal static extern bool INTL_IterateAgent(ref int id);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern Agent INTL_GetLocalAgentById(int id);

        [MethodImpl(MethodImplOptions.InternalCall)]
        internal static extern bool INTL_IterateLocalAgent(ref int id);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern Prop INTL_GetPropById(int id);

        [MethodImpl(MethodImplOptions.InternalCall)]
        internal static extern bool INTL_IterateProp(ref int id);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern Scene INTL_GetScene();

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern View INTL_GetView();
        #endregion
        #endregion

        /*
         * 
         * Private methods
         * 
         */
        #region PRIVATE_METHODS
        private static void OnFrameStarted(float time)
        {
            // With no subscribers the event field is null and the null-conditional operator skips
            // the call, so raising it does nothing.
            FrameStarted?.Invoke(time);
        }

        private static void OnFrameEnded(float time)
        {
            FrameEnded?.Invoke(time);
        }

        private static void OnAgentSpawned(Agent agent)
        {
            AgentSpawned?.Invoke(agent);
        }

        private static void OnAgentRemoved(Agent agent)
        {
            AgentRemoved?.Invoke(agent);
        }

        /// <summary>
        /// Passes both the previous and the new controlling player so handlers can react to the
        /// handover.
        /// </summary>
        private static void OnAgentControlChanged(Agent agent, Player oldPlayer, Player newPlayer)
        {
            // Handlers receive all three values at once; the agent's previous controller is not
            // kept anywhere else on the script side.
            AgentControlChanged?.Invoke(agent, oldPlayer, newPlayer);
        }

        private static void OnPropSpawned(Prop prop)
        {
            // Prop events follow the same pattern as the agent events: a null check through ?. and
            // a direct invoke with the prop.
            PropSpawned?.Invoke(prop);
        }

        private static void OnPropRemoved(Prop prop)
        {
            PropRemoved?.Invoke(prop);
        }
        #endregion

        /*
         * 
         * Events
         * 
         */
        #region EVENTS
        public static event FrameEventHandler FrameStarted;
        /// <summary>
        /// These events are static, so a handler stays referenced by the World type until it is
        /// explicitly removed.
        /// </summary>
        public static event FrameEventHandler FrameEnded;
        public static event AgentEventHandler AgentSpawned;
        public static event AgentEventHandler AgentRemoved;
        public static event AgentControlChangedEventHandler AgentControlChanged;
        public static event PropEventHandler PropSpawned;
        public static event PropEventHandler PropRemoved;
        #endregion

        /*
         * 
         * Properties
         * 
         */
        #region PROPERTIES
        public static double Time => INTL_GetTime();
        #endregion

        /*
         * 
         * Functions
         * 
         */
        #region FUNCTIONS
        public static void Create(Vector3 minBound, Vector3 maxBound)
        {
            // The bounds are method parameters, so the ref arguments give the engine addresses of
            // these local copies, not the caller's variables.
            INTL_Create(ref minBound, ref maxBound);
        }

        public static void Clear()
        {
            INTL_Clear();
        }

        public static void ClearAgents()
        {
            // ClearAgents and ClearProps are separate internal calls, so one kind of object can be
            // emptied while the other is kept.
            INTL_ClearAgents();
        }

        public static void ClearProps()
        {
            INTL_ClearProps();
        }

        /// <summary>
        /// The creature must exist or this throws before spawning; local chooses between a local
        /// agent and a regular one.
        /// </summary>
        public static Agent SpawnAgent(Transform transform, Creature creature, bool local = false)
        {
            return INTL_SpawnAgent(ref transform, creature.GetPtrOrThrow(), local);
        }

        /// <summary>
        /// The blueprint must exist or this throws before spawning.
        /// </summary>
        public static Prop SpawnProp(Transform transform, Blueprint blueprint)
        {
            return INTL_SpawnProp(ref transform, blueprint.GetPtrOrThrow());
        }
        #endregion

        /*
         * Window
         * 
         */
        public static Window Window => INTL_GetWindow();

        /// <summary>
        /// Read and written straight through to the engine; no range check is done here.
        /// </summary>
        public static float TimeScale
        {
            get => INTL_GetTimeScale();
            set => INTL_SetTimeScale(value);
        }

        /*
         * Agents
         * 
         */
        private static AgentEnumerable __agents = new AgentEnumerable();

        /// <summary>
        /// AgentEnumerator.Current also goes through this method, so a lookup by id and a step of
        /// the walk use the same internal call.
        /// </summary>
        public static Agent GetAgentById(int id)
        {
            return INTL_GetAgentById(id);
        }

        /// <summary>
        /// One enumerable is created in the static initializer and returned on every access; it is
        /// only a factory for per-loop enumerators.
        /// </summary>
        public static AgentEnumerable Agents => __agents;

        private static LocalAgentEnumerable __localAgents = new LocalAgentEnumerable();

        /// <summary>
        /// This lookup is the one LocalAgentEnumerator uses, and it goes through a separate
        /// internal call from GetAgentById.
        /// </summary>
        public static Agent GetLocalAgentById(int id)
        {
            return INTL_GetLocalAgentById(id);
        }

        /// <summary>
        /// Like Agents, this returns a cached, stateless enumerable whose GetEnumerator starts a
        /// new walk each time.
        /// </summary>
        public static LocalAgentEnumerable LocalAgents => __localAgents;

        /*
         * Props
         * 
         */
        private static PropEnumerable __props = new PropEnumerable();

        public static Prop GetPropById(int id)
        {
            return INTL_GetPropById(id);
        }

        /// <summary>
        /// Returns the cached prop enumerable; foreach over it goes through PropEnumerator and
        /// GetPropById.
        /// </summary>
        public static PropEnumerable Props => __props;

        /*
         * Scene
         * 
         */
        public static Scene Scene => INTL_GetScene();

        /// <summary>
        /// Unlike the cached enumerables, Scene and View query the engine again on every access, so
        /// two reads may return different wrapper instances.
        /// </summary>
        public static View View => INTL_GetView();
    }
}
