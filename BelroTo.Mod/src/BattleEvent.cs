/*
 * Keeps a static registry of battle-scoped event handlers and runs the battle start and end
 * sequence. Each registration method adds a handler to an engine or private event and also records
 * it in a matching list, so that CleanBattleEnd can unsubscribe all of them when End runs. Start
 * raises the battle-start event at once, except on a client that has not yet called
 * SetInitialized; in that case SetInitialized raises it later. Frame-end handlers go through a
 * wrapper that first updates each human agent's ground flags. Timed handlers are run by a
 * per-frame check hooked to World.FrameStarted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class BattleEvent
    {
        /// <summary>
        /// Set by SetInitialized and cleared by ResetBattleState. On a client it decides whether
        /// starting a battle raises BattleFullyStarted right away or waits for SetInitialized.
        /// </summary>
        private static bool _isInitialized;
        private static bool _isBattleStarted = false;
        /// <summary>
        /// Each list mirrors the handlers attached to one event through this class. The lists let
        /// the registration methods refuse duplicates and let CleanBattleEnd detach every handler
        /// without access to the event's invocation list.
        /// </summary>
        private static List<VoidEventHandler> _battleStarted = new List<VoidEventHandler>();
        private static List<VoidEventHandler> _battleEnded = new List<VoidEventHandler>();
        private static List<FrameEventHandler> _battleFrameStarted = new List<FrameEventHandler>();
        private static List<FrameEventHandler> _battleFrameEnded = new List<FrameEventHandler>();
        private static List<FrameEventHandler> _gameFrameStarted = new List<FrameEventHandler>();
        private static List<FrameEventHandler> _gameFrameEnded = new List<FrameEventHandler>();
        private static List<PlayerEventHandler> _networkPlayerConnected = new List<PlayerEventHandler>();
        private static List<PlayerEventHandler> _networkPlayerDisconnected = new List<PlayerEventHandler>();
        private static List<AgentEventHandler> _worldAgentSpawned = new List<AgentEventHandler>();
        private static List<AgentEventHandler> _worldAgentRemoved = new List<AgentEventHandler>();
        private static List<AgentControlChangedEventHandler> _agentControlChanged = new List<AgentControlChangedEventHandler>();
        /// <summary>
        /// Null means no timed events exist and TimedEventCheck is not hooked. TimedEvent creates
        /// the list and hooks the check together.
        /// </summary>
        private static List<TimedEvent> _timedEvents = null;

        /// <summary>
        /// These events are private, so only this class raises them. Outside code raises
        /// PlayerFullyConnected through InvokePlayerConnected.
        /// </summary>
        private static event PlayerEventHandler PlayerFullyConnected;
        private static event VoidEventHandler BattleFullyStarted;
        private static event VoidEventHandler BattleEndedEvent;
        /// <summary>
        /// Handlers registered with BattleFrameEnded are chained here. OnWorldFrameEndedInternal
        /// raises this event after it updates agent ground state.
        /// </summary>
        private static event FrameEventHandler WorldFrameEndedInternal;

        /// <summary>
        /// Runs the battle-start sequence for the given map name. On a server, new connections stay
        /// blocked while the map loads and the start handlers run, and they are reopened
        /// afterwards.
        /// </summary>
        public static void Start( string map)
        {
            if (Network.IsServer)
            {
                Server.BlockNewConnections = true;
            }

            // When MapLoader.SuppressUnload is set, no map is loaded here and the map already in
            // place is used.
            if (!MapLoader.SuppressUnload)
            {
                MapLoader.LoadMap(map);
            }

            OnBattleStartedInternal();
            if (Network.IsServer)
            {
                Server.BlockNewConnections = false;
            }
        }

        /// <summary>
        /// The map is unloaded before the end handlers run. OnBattleEndedInternal then detaches
        /// every registered handler and resets the game.
        /// </summary>
        public static void End()
        {
            MapLoader.UnloadMap();
            OnBattleEndedInternal();
        }

        /// <summary>
        /// The battle counts as started even when the start event is held back for a client that is
        /// not yet initialized.
        /// </summary>
        private static void OnBattleStartedInternal()
        {
            _isBattleStarted = true;

            // either we're not a client or we are a client that has an isInitialized flag

            if (!Network.IsClient || _isInitialized)
            {
                // On a server, NetMsg is initialized before any start handler runs, so the
                // handlers can use it.
                if (Network.IsServer)
                {
                    My.Gamemode.NetMsg.Init();
                }

                if (BattleFullyStarted != null)
                    BattleFullyStarted();
            }
        }

        /// <summary>
        /// The order matters. End handlers run first, while they are still subscribed.
        /// CleanBattleEnd then detaches them, and Game.Reset comes last.
        /// </summary>
        private static void OnBattleEndedInternal()
        {
            _isBattleStarted = false;
            if (BattleEndedEvent != null)
                BattleEndedEvent();
            CleanBattleEnd();
            BelroTo.Game.Reset();
        }

        // properties
        public static bool IsBattleActive => _isBattleStarted;

        /// <summary>
        /// Writes, through the error channel, the method of every handler registered for battle
        /// frame start and battle frame end.
        /// </summary>
        public static void Debug()
        {
            DebugMessage.Error("debugging!");
            foreach (var item in _battleFrameStarted)
            {
                DebugMessage.Error(item.Method.ToString());
            }

            foreach (var item in _battleFrameEnded)
            {
                DebugMessage.Error(item.Method.ToString());

            }
        }

        /// <summary>
        /// Detaches every handler recorded in the lists from its event, empties the lists and drops
        /// all timed events. Any handler needed in a later battle must be registered again.
        /// </summary>
        public static void CleanBattleEnd()
        {
            // unsubscribe from all subscribed events
            foreach (var item in _battleStarted)
            {
                BattleFullyStarted -= item;
            }

            foreach (var item in _battleEnded)
            {
                BattleEndedEvent -= item;
            }

            foreach (var item in _battleFrameStarted)
            {
                World.FrameStarted -= item;
            }

            foreach (var item in _battleFrameEnded)
            {
                WorldFrameEndedInternal -= item;
            }

            foreach (var item in _networkPlayerConnected)
            {
                PlayerFullyConnected -= item;
            }

            foreach (var item in _networkPlayerDisconnected)
            {
                Server.PlayerDisconnected -= item;
            }

            foreach (var item in _gameFrameStarted)
            {
                Game.FrameStarted -= item;
            }

            foreach (var item in _worldAgentSpawned)
            {
                World.AgentSpawned -= item;
            }

            foreach (var item in _worldAgentRemoved)
            {
                World.AgentRemoved -= item;
            }

            foreach (var item in _agentControlChanged)
            {
                World.AgentControlChanged -= item;
            }

            foreach (var item in _gameFrameEnded)
            {
                Game.FrameEnded -= item;
            }

            // The wrapper is attached only while at least one frame-end handler is registered. It
            // is detached here only in that case, and before the list is cleared.
            if (_battleFrameEnded.Count > 0)
            {
                // okay to remove...cause added in 'battlefameended'
                World.FrameEnded -= OnWorldFrameEndedInternal;
            }

            // also clear the lists
            _battleStarted.Clear();
            _battleEnded.Clear();
            _battleFrameStarted.Clear();
            _battleFrameEnded.Clear();
            _networkPlayerConnected.Clear();
            _networkPlayerDisconnected.Clear();
            _gameFrameStarted.Clear();
            _gameFrameEnded.Clear();
            _worldAgentSpawned.Clear();
            _worldAgentRemoved.Clear();
            _agentControlChanged.Clear();
            _timedEvents = null;
            

            // internal battle events
            BelroTo.Game?.LogicCombat?.CombatEvents.CleanBattleEnd();

            // Unhooks the timed-event check together with the list dropped above. The next
            // TimedEvent call creates a new list and hooks the check again.
            World.FrameStarted -= TimedEventCheck;
        }
        /// <summary>
        /// Passing add as true subscribes the method; a method already in the list is ignored.
        /// Passing false unsubscribes it. BattleEnded, BattleFrameStarted, GameFrameStarted,
        /// GameFrameEnded, the network methods and the agent methods below all follow this same
        /// pattern.
        /// </summary>
        public static void BattleStarted(VoidEventHandler method, bool add = true)
        {
            if (add)
            {
                if (_battleStarted.Contains(method))
                    return;
                BattleFullyStarted += method;
                _battleStarted.Add(method);
            }
            else
            {
                BattleFullyStarted -= method;
                _battleStarted.Remove(method);
            }
        }

        /// <summary>
        /// Copies each human agent's IsOnGround into WasOnGround and then reads the new value from
        /// the agent. Frame-end handlers invoked afterwards can compare the two to detect a landing
        /// or a takeoff in this frame.
        /// </summary>
        private static void OnWorldFrameEndedInternal(float time)
        {
            foreach (var agent in World.Agents)
            {
                if (agent.UserData is HumanAgentData)
                {
                    agent.Get<HumanAgentData>().WasOnGround = agent.Get<HumanAgentData>().IsOnGround;
                    agent.Get<HumanAgentData>().IsOnGround = agent.IsOnGround;
                }
            }

            WorldFrameEndedInternal?.Invoke(time);
        }

        public static void BattleEnded(VoidEventHandler method, bool add = true)
        {
            if (add)
            {
                if (_battleEnded.Contains(method))
                    return;
                BattleEndedEvent += method;
                _battleEnded.Add(method);
            }
            else
            {
                BattleEndedEvent -= method;
                _battleEnded.Remove(method);
            }
        }
        public static void BattleFrameStarted(FrameEventHandler method, bool add = true)
        {
            if (add)
            {
                if (_battleFrameStarted.Contains(method))
                    return;
                World.FrameStarted += method;
                _battleFrameStarted.Add(method);
            }
            else
            {
                World.FrameStarted -= method;
                _battleFrameStarted.Remove(method);
            }
        }
        /// <summary>
        /// Unlike the other registration methods, the handler goes on the private
        /// WorldFrameEndedInternal event. World.FrameEnded gets only the shared wrapper, which is
        /// attached when the first handler arrives and detached when the last one leaves.
        /// </summary>
        public static void BattleFrameEnded(FrameEventHandler method, bool add = true)
        {
            if (add)
            {
                if (_battleFrameEnded.Contains(method))
                    return;
                if (_battleFrameEnded.Count == 0)
                {
                    World.FrameEnded += OnWorldFrameEndedInternal;
                }
                _battleFrameEnded.Add(method);
                WorldFrameEndedInternal += method;
            }
            else
            {
                WorldFrameEndedInternal -= method;
                _battleFrameEnded.Remove(method);

                if (_battleFrameEnded.Count == 0)
                {
                    World.FrameEnded -= OnWorldFrameEndedInternal;
                }
            }
        }
        public static void GameFrameStarted(FrameEventHandler method, bool add = true)
        {
            if (add)
            {
                if (_gameFrameStarted.Contains(method))
                    return;
                Game.FrameStarted += method;
                _gameFrameStarted.Add(method);
            }
            else
            {
                Game.FrameStarted -= method;
                _gameFrameStarted.Remove(method);
            }
        }
        public static void GameFrameEnded(FrameEventHandler method, bool add = true)
        {
            if (add)
            {
                if (_gameFrameEnded.Contains(method))
                    return;
                Game.FrameEnded += method;
                _gameFrameEnded.Add(method);
            }
            else
            {
                Game.FrameEnded -= method;
                _gameFrameEnded.Remove(method);
            }
        }

        /// <summary>
        /// Registers a method to be called every time seconds of world time. The first call comes
        /// only after one full interval, measured from the first frame check. A duplicate method
        /// only logs a warning and is still added, so it fires twice. Removal marks matching
        /// entries as Deleted; TimedEventCheck drops them on the next frame.
        /// </summary>
        internal static void TimedEvent(FrameEventHandler method, float time, bool add = true)
        {
            if (add)
            {
                if (_timedEvents == null)
                {
                    World.FrameStarted += TimedEventCheck;
                    _timedEvents = new List<TimedEvent>();
                }
                if (_timedEvents.Any(x => x.Method == method))
                {
                    DebugMessage.Error("warning: method " + method.Method.Name + " exists already in TimedEvent!");
                }
                // NextTrigger of -1 marks an entry that is not yet scheduled. TimedEventCheck sets
                // its first trigger time on the next frame.
                _timedEvents.Add(new TimedEvent()
                {
                    Method = method,
                    Interval = time,
                    NextTrigger = -1f,
                });
            }
            else
            {
                if (_timedEvents != null)
                {
                    for (int i = 0; i < _timedEvents.Count; i++)
                    {
                        if (_timedEvents[i].Method == method)
                        {
                            _timedEvents[i].Deleted = true;
                        }
                    }
                    if (_timedEvents.Count == 0)
                    {
                        World.FrameStarted -= TimedEventCheck;
                        _timedEvents = null;
                    }
                }
            }
        }
        /// <summary>
        /// Runs on every world frame start. It removes the entries marked Deleted, iterating
        /// backwards so the indices stay valid. It then schedules new entries and fires the ones
        /// that are due.
        /// </summary>
        private static void TimedEventCheck(float time)
        {
            if (_timedEvents == null)
                return;

            for (int i = _timedEvents.Count - 1; i >= 0; i--)
            {
                if (_timedEvents[i].Deleted)
                {
                    _timedEvents.RemoveAt(i);
                }
            }

            // must make copy because some methods (e.g. from LogicCombat) unsubscribe
            // from the events in the loop -> fucks up writing to the collection
            foreach (TimedEvent timedEvent in new List<TimedEvent>(_timedEvents))
            {
                if (timedEvent.NextTrigger == -1f)
                {
                    timedEvent.NextTrigger = (float) World.Time + timedEvent.Interval;
                }
                else
                {
                    if (timedEvent.NextTrigger <= World.Time)
                    {
                        // The handler receives the time since the previous trigger. For example,
                        // with Interval 2 and NextTrigger 10, at World.Time 10.3 it gets 2.3 and
                        // NextTrigger becomes 12. An entry fires at most once per frame. After a
                        // long stall it catches up over the following frames, because NextTrigger
                        // moves forward by only one interval each time.
                        timedEvent.Method.Invoke(((float) World.Time - timedEvent.NextTrigger) +
                                                 timedEvent.Interval);
                        timedEvent.NextTrigger += timedEvent.Interval;
                    }
                }
            }
        }

        public static void NetworkPlayerConnected(PlayerEventHandler method, bool add = true)
        {
            if (add)
            {
                if (_networkPlayerConnected.Contains(method))
                    return;
                PlayerFullyConnected += method;
                _networkPlayerConnected.Add(method);
            }
            else
            {
                PlayerFullyConnected -= method;
                _networkPlayerConnected.Remove(method);
            }
        }
        public static void NetworkPlayerDisconnected(PlayerEventHandler method, bool add = true)
        {
            if (add)
            {
                if (_networkPlayerDisconnected.Contains(method))
                    return;
                Server.PlayerDisconnected += method;
                _networkPlayerDisconnected.Add(method);
            }
            else
            {
                Server.PlayerDisconnected -= method;
                _networkPlayerDisconnected.Remove(method);
            }
        }
        public static void WorldAgentSpawned(AgentEventHandler method, bool add = true)
        {
            if (add)
            {
                if (_worldAgentSpawned.Contains(method))
                    return;
                World.AgentSpawned += method;
                _worldAgentSpawned.Add(method);
            }
            else
            {
                World.AgentSpawned -= method;
                _worldAgentSpawned.Remove(method);
            }
        }
        public static void WorldAgentRemoved(AgentEventHandler method, bool add = true)
        {
            if (add)
            {
                if (_worldAgentRemoved.Contains(method))
                    return;
                World.AgentRemoved += method;
                _worldAgentRemoved.Add(method);
            }
            else
            {
                World.AgentRemoved -= method;
                _worldAgentRemoved.Remove(method);
            }
        }
        public static void AgentControlChanged(AgentControlChangedEventHandler method, bool add = true)
        {
            if (add)
            {
                if (_agentControlChanged.Contains(method))
                    return;
                World.AgentControlChanged += method;
                _agentControlChanged.Add(method);
            }
            else
            {
                World.AgentControlChanged -= method;
                _agentControlChanged.Remove(method);
            }
        }

        /// <summary>
        /// Public way to raise the private PlayerFullyConnected event. Handlers registered with
        /// NetworkPlayerConnected run only when something calls this method.
        /// </summary>
        public static void InvokePlayerConnected(Player player)
        {
            if (PlayerFullyConnected != null)
                PlayerFullyConnected(player);
        }

        /// <summary>
        /// Marks the client as ready to run the battle. On a client with at least one start
        /// handler, it initializes NetMsg and raises the start event that OnBattleStartedInternal
        /// held back.
        /// </summary>
        public static void SetInitialized()
        {
            _isInitialized = true;

            if (Network.IsClient && BattleFullyStarted != null)
            {
                BelroTo.Game.NetMsg.Init();
                BattleFullyStarted();
            }
        }

        /// <summary>
        /// Clears both flags, so that after this a client waits for SetInitialized again before its
        /// start handlers run.
        /// </summary>
        public static void ResetBattleState()
        {
            _isInitialized    = false;
            _isBattleStarted  = false;
        }
    }

    /// <summary>
    /// One timed entry. Interval and NextTrigger are in world-time seconds, and Deleted defers
    /// removal to the next frame check.
    /// </summary>
    internal class TimedEvent
    {
        public FrameEventHandler Method;
        public float             Interval;
        public float             NextTrigger;
        public bool              Deleted;
    }
}
