/*
 * Keeps the bodies of dead agents for a limited time and count. Deaths register through the spawn
 * hook, disable the body's collisions and enqueue its entity, dropping the oldest entities beyond
 * the configured limit. Each battle frame, airborne bodies are snapped to the ground by raycast or
 * moved by their velocity under gravity. On the server, finished death animations are pinned to
 * their end and bodies are removed after a delay. Battle end clears everything.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    class CorpsesManager
    {
        private const int MaximumCorpses = 5;
        private const double TimeBeforeRemoval = 5.0f;

        public Queue<Entity> _corpsesEntities = new Queue<Entity>();
        private Dictionary<Agent, double> _deadAgents = new Dictionary<Agent, double>();

        public CorpsesManager()
        {
            BattleEvent.BattleFrameStarted(Update, true);
            BattleEvent.BattleEnded(RemoveAllCorpses, true);
            BattleEvent.WorldAgentSpawned(agent => agent.Died += AgentDied, true);
            BattleEvent.WorldAgentRemoved(AgentRemoved, true);
        }

        private void AgentRemoved(Agent agent)
        {
            // Clients drop removed agents here; on the server the entry is removed by Update
            // instead.
            if (!Network.IsServer && _deadAgents.ContainsKey(agent))
                _deadAgents.Remove(agent);
        }

        private void Update(float time)
        {
            RaycastHit hit;
            foreach (var pair in _deadAgents.Where(pair => pair.Key.UserData != null
            && !pair.Key.Get<AgentData>().IsOnGround))
            {
                var victim = pair.Key;
                // The ray starts one unit above the body and reaches down by one unit plus this
                // frame's fall, so a hit snaps the body to the ground and stops its movement.
                if (World.Scene.Raycast(victim.Position.Translation + Vector3.Up, new Vector3(0, 0, victim.Velocity.Z * time - 1), PhysicsFilter.Default, out hit))
                {
                    victim.Position = victim.Position.ReplaceTranslation(hit.Position);
                    victim.Get<AgentData>().IsOnGround = true;
                }
                else
                {
                    var newPos = victim.Position.ReplaceTranslation(victim.Position.Translation + victim.Velocity * time);
                    if (newPos.WithinBounds())
                    {
                        victim.Position = newPos;
                    }
                    else
                    {
                        // body fell out of map
                        victim.Get<AgentData>().IsOnGround = true;
                    }
                    // simulate gravity
                    victim.Velocity -= new Vector3(0, 0, time * 9.81f);
                }
            }
            if (Network.IsServer)
            {
                // Iterating a copy lets entries be removed from the dictionary inside the loop.
                foreach (var pair in _deadAgents.ToList())
                {
                    Agent victim = pair.Key;
                    AgentAction firstAction = victim.GetAction(0), secondAction = victim.GetAction(1);
                    // Once neither action slot is playing, the agent is removed TimeBeforeRemoval
                    // seconds after death; e.g. an agent that died at 100.0 is removed on the
                    // first frame after 105.0.
                    if (firstAction == null && secondAction == null)
                        if (World.Time > pair.Value + TimeBeforeRemoval) {
                            if (Network.IsServer)
                            {
                                victim.Entity.UserData = null;
                                victim.Remove(true);
                            }
                            _deadAgents.Remove(pair.Key);
                        }
                    // Action durations are measured from the time of death, so an action lasting
                    // 2.5 s is forced to its final pose once World.Time passes death time plus
                    // 2.5.
                    if (firstAction != null && World.Time > pair.Value + firstAction.Duration)
                        victim.SetActionProgress(0, 1f);
                    if (secondAction != null && World.Time > pair.Value + secondAction.Duration)
                        victim.SetActionProgress(1, 1f);
                }
            }
        }

        public void RemoveAllCorpses()
        {
            foreach (Agent key in _deadAgents.Keys)
                if (Network.IsServer)
                    key.Remove(true);
            foreach (Entity corpsesEntity in _corpsesEntities)
                SuperKludge.RemoveEntity(corpsesEntity);
            _corpsesEntities.Clear();
            _deadAgents.Clear();
        }
        private void AgentDied(Agent agent)
        {
            // The limit is at least one: with a configured 0, each new death first removes the
            // previous body's entity.
            while (_corpsesEntities.Count >= System.Math.Max(ManualConfig.MyConfig.CoprsesNumber,1))
            {
                SuperKludge.RemoveEntity(_corpsesEntities.Dequeue());
            }
            //allow to go through dead bodies since provoking collisions can go havoc.
            agent.Entity.SetBodyInstancePhysicsInteractions(0, PhysicsHelper.GetObjectInteractions(PhysicsObjectFlags.None, (uint)agent.Id + 1, false));
            _corpsesEntities.Enqueue(agent.Entity);
            // The recorded death time is the base for the removal delay and action-end checks in
            // Update; Add throws if the same agent dies twice while still tracked.
            _deadAgents.Add(agent, World.Time);
        }
    }
}
