using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;

namespace BelroTo.Mod
{
    /// <summary>
    /// Hierarchical state machine kept as a stack. m_States always ends in a null slot, which is
    /// where the next child is pushed.
    /// </summary>
    public class HSM
    {
        /// <summary>
        /// Transitions are shared singletons compared by reference, so OnUpdate must return one of
        /// these and never a new HSMTransition.
        /// </summary>
        static HSMTransition s_TransitionStop = new HSMTransition();
        static HSMTransition s_TransitionContinue = new HSMTransition();
        static HSMTransition s_TransitionRunChild = new HSMTransition();

        private object m_Owner;
        Dictionary<int, HSMState> m_RegisteredStates = new Dictionary<int, HSMState>();

        private List<HSMState> m_States = new List<HSMState>();
        private List<Type> m_StatesType = new List<Type>();

        private Type m_RootStateType;

        public static HSMTransition Transition_Stop()
        {
            return s_TransitionStop;
        }

        public static HSMTransition Transition_Continue()
        {
            return s_TransitionContinue;
        }

        /// <summary>
        /// This reuses one static object, so a returned value is only valid until the next RunChild
        /// or KeepRunningOrContinue call.
        /// </summary>
        public static HSMTransition Transition_RunChild<STATE>(HSMState childState) where STATE : HSMState
        {
            s_TransitionRunChild.type = typeof(STATE);
            s_TransitionRunChild.state = childState;
            return s_TransitionRunChild;
        }

        public static HSMTransition Transition_KeepRunningOrContinue(HSMState childState)
        {
            if (childState != null)
            {
                s_TransitionRunChild.type = childState.GetType();
                s_TransitionRunChild.state = childState;
                return s_TransitionRunChild;
            }

            return s_TransitionContinue;
        }


        public HSM(object owner, Type rootStateType)
        {
            this.m_Owner = owner;
            this.m_RootStateType = rootStateType;

            // Seed the trailing null slot that PushState fills and that Update reads as "no
            // child".
            this.m_States.Add(null);
            this.m_StatesType.Add(null);
        }

        public void StartHSM()
        {
            if (m_RootStateType != null && typeof(HSMState).IsAssignableFrom(m_RootStateType))
            {
                HSMState state = this.PushState(this.m_RootStateType);
                state.OnStart(this, null);
            }
            else
            {
                Game.Message("[HSM] Incorrect root state");
            }
        }

        public void StopHSM()
        {
            if (this.m_States.Count > 0)
                this.TerminateState(0);
        }

        /// <summary>
        /// Update all running states with deltaTime
        /// </summary>
        /// <param name="deltaTime">Time step</param>
        public void Update(float deltaTime)
        {

            int i = 0;

            // Count - 1 skips the trailing null slot. Each pass updates one level and then
            // descends into its child, so a whole chain runs in a single frame.
            while (i < this.m_States.Count - 1)
            {
                HSMState currentState = this.m_States[i];

                int childIndex = i + 1;
                HSMState childState = this.m_States[childIndex];

                HSMTransition transition = currentState.OnUpdate(this, deltaTime, childState);
                // Continue means the state keeps running with no child, so any running child and
                // its descendants are stopped.
                if (ReferenceEquals(transition, s_TransitionContinue))
                {
                    if (childState != null)
                        this.TerminateState(childIndex);

                    break;
                }

                if (ReferenceEquals(transition, s_TransitionStop))
                {
                    this.TerminateState(i);
                    break;
                }

                // A child is kept only when the transition names the running child's exact type
                // and instance. Otherwise the child is replaced by a fresh push.
                if (transition.state != null && transition.type == this.m_StatesType[childIndex] && ReferenceEquals(transition.state, childState))
                {
                    ++i;
                    continue;
                }

                if (childState != null)
                    this.TerminateState(childIndex);

                // After the old child is terminated, the trailing null slot is at childIndex, so
                // the new state lands there and is updated on the next pass of the loop.
                HSMState newChildState = this.PushState(transition.type);
                newChildState.OnStart(this, currentState);

                ++i;
            }
        }

        /// <summary>
        /// Create and register a state ahead of use. Use it to avoid memory allocation on runtime
        /// </summary>
        /// <typeparam name="STATE">The state type</typeparam>
        /// <returns>The allocated state</returns>
        public STATE PreallocateState<STATE>() where STATE : HSMState
        {
            STATE state = Activator.CreateInstance<STATE>();
            // Keyed by the type's hash code. Dictionary.Add throws if this type was already
            // registered, including by an earlier GetNewState.
            this.m_RegisteredStates.Add(typeof(STATE).GetHashCode(), state);
            state.OnInitialize(this);
            return state;
        }

        private HSMState GetNewState(Type stateType)
        {
            HSMState state = null;
            int hashKey = stateType.GetHashCode();
            // States are cached per type, so pushing the same type again reuses one instance and
            // OnInitialize runs only once per type.
            if (!this.m_RegisteredStates.TryGetValue(hashKey, out state))
            {
                state = (HSMState)Activator.CreateInstance(stateType);
                this.m_RegisteredStates.Add(hashKey, state);
                state.OnInitialize(this);
            }

            return state;
        }

        /// <summary>
        /// Check if the following state is active
        /// </summary>
        /// <param name="state"> The state</param>
        /// <returns>True if the state is active</returns>
        public bool IsStateActive(HSMState state)
        {
            return this.m_States.Contains(state);
        }

        /// <summary>
        /// Stop the running state specified by its index and all its sub states.
        /// Each stopped state is called with OnStop
        /// </summary>
        /// <param name="index"> Index of the first state to end.</param>
        private void TerminateState(int index)
        {

            // Stops run deepest first, from the last real state up to index. The trailing null is
            // skipped.
            for (int i = m_States.Count - 2; i >= index; --i)
            {
                m_States[i].OnStop(this);
            }

            // Removes every real entry from index on except one slot, which is then cleared. This
            // keeps the trailing-null invariant.
            int entriesToRemove = this.m_States.Count - index - 1;
            this.m_States.RemoveRange(index, entriesToRemove);
            this.m_StatesType.RemoveRange(index, entriesToRemove);

            this.m_States[index] = null;
            this.m_StatesType[index] = null;
        }

        /// <summary>
        /// Create or reuse a state and start it
        /// </summary>
        /// <param name="stateType"> The state type to create sub state</param>
        /// <returns>The created sub state</returns>
        private HSMState PushState(Type stateType)
        {
            int index = this.m_States.Count - 1;
            HSMState state = this.GetNewState(stateType);
            this.m_States[index] = state;
            this.m_StatesType[index] = stateType;

            this.m_States.Add(null);
            this.m_StatesType.Add(null);
            return state;
        }
        
        public T GetOwner<T>() where T : class
        {
            return m_Owner as T;
        }
        
        public void SendEvent(HSMEvent evt, object value = null, params object[] values)
        {
            // Events go root first and stop at the first state that returns Handled.
            for (int i = 0; i < m_States.Count - 1; ++i)
            {
                if (m_States[i].OnReceiveEvent(this, evt, value, values) == EEventHandleRes.Handled)
                    break;
            }
        }

    }

    /// <summary>
    /// Only the string hash is stored, so two different names that share a hash compare equal.
    /// </summary>
    public struct HSMEvent
    {
        private int m_EventHash;
        public HSMEvent(string eventName)
        {
            m_EventHash = eventName.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            if (!(obj is HSMEvent)) return false;

            HSMEvent evt = (HSMEvent)obj;
            return m_EventHash == evt.m_EventHash;
        }

        public bool Equals(HSMEvent evt)
        {
            return m_EventHash == evt.m_EventHash;
        }

        public override int GetHashCode()
        {
            return m_EventHash;
        }

        public static bool operator ==(HSMEvent a, HSMEvent b)
        {
            return a.m_EventHash == b.m_EventHash;
        }

        public static bool operator !=(HSMEvent a, HSMEvent b)
        {
            return a.m_EventHash != b.m_EventHash;
        }
    }
    public abstract class HSMState
    {
        public virtual void OnInitialize(HSM hsm) { }

        /// <summary>
        /// Function called once when the state is started by a transition
        /// </summary>
        /// <param name="hsm"> The state machine </param>
        public virtual void OnStart(HSM hsm, HSMState parent) { }

        /// <summary>
        /// Function called each frame while this state is active
        /// until the transition function returns a Stop
        /// </summary>
        /// <param name="hsm"> The state machine</param>
        /// <param name="deltaTime"> The delta frame time</param>
        /// <returns> Transition to notify the state machine about what to do with this state</returns>
        public virtual HSMTransition OnUpdate(HSM hsm, float deltaTime, HSMState activeChildState)
        {
            return HSM.Transition_Continue();
        }

        /// <summary>
        /// Function called when the state has been transitioned out
        /// </summary>
        /// <param name="hsm"> The state machine</param>
        public virtual void OnStop(HSM hsm) { }

        /// <summary>
        /// Try to handle an event
        /// </summary>
        /// <param name="evt">The event</param>
        /// <param name="value">First event parameter</param>
        /// <param name="values">Following events parameter</param>
        /// <returns>Handled if the event is handled</returns>
        public virtual EEventHandleRes OnReceiveEvent(HSM hsm, HSMEvent evt, object value = null, params object[] values) { return EEventHandleRes.NotHandled; }
    }

    public class HSMTransition
    {
        public Type type;
        public HSMState state;
    }

}
