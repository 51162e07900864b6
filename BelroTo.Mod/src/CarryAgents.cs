/*
 * Keeps the carry spots of agents, the agents sitting in them and the spawned horses, and links
 * them to the network. The constructor builds the two message actions and hooks the battle
 * frame-end and player-connected events, so an instance must exist before either message or event
 * is used. Trigger mounts an agent into the nearest listed spot within reach. On clients, the
 * mount message finds a spot by index in the parent agent's HumanAgentData, and the horse message
 * gives an agent horse data and a fresh PlayerData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    /// <summary>
    /// Tracks spots carried by other agents and who sits in them; positions are reapplied every
    /// frame end and current state is replayed to newly joined players.
    /// </summary>
    internal class CarryAgents
    {
        /// <summary>
        /// Static, so each new instance replaces the action that SyncNewPlayer sends through.
        /// </summary>
        public static AbstractNetmsgAction SendHorseData;
        public AbstractNetmsgAction SendMount;
        /// <summary>
        /// Replayed in list order to each joining player; only the agent id of each horse goes over
        /// the wire.
        /// </summary>
        public List<AgentDataHorse> HorsesSpawned = new List<AgentDataHorse>();
        public List<AgentSpot> AgentSpots = new List<AgentSpot>();
        /// <summary>
        /// Each agent maps to at most one spot; Trigger refuses agents already present as keys.
        /// </summary>
        public Dictionary<Agent, AgentSpot> Occupants = new Dictionary<Agent, AgentSpot>();

        public CarryAgents()
        {
            SendHorseData = new SendHorseDataNetworkAction(this);
            SendMount = new SendMountNetworkAction(this);
            BattleEvent.BattleFrameEnded(UpdatePosition);
            BattleEvent.NetworkPlayerConnected(SyncNewPlayer);
        }
        
        private void ReceiveSendMount(Dictionary<string, object> elements, Player player, NetmsgConnection connection)
        {
            // Elements are unboxed by exact type, so a missing key or a value of another type
            // throws.
            Agent child = World.GetAgentById((int) elements["child"]);
            Agent parent = World.GetAgentById((int) elements["parent"]);
            int spotId = (int) elements["spotId"];
            bool mount = (bool) elements["mount"];
            // Only clients apply the change; on other peers the values are read and dropped.
            if (Network.IsClient)
            {
                // spotId indexes the parent's own spot list, so both sides need the same spot
                // order for the index to name the same spot.
                AgentSpot agentSpot = parent.Get<HumanAgentData>().AgentSpots[spotId];
                if (mount)
                {
                    agentSpot.Mount(child);
                    return;
                }
                // A false mount flag empties the spot; the child id plays no part in unmounting.
                agentSpot.UnMount();
            }
        }

        private void ReceiveHorseData(Dictionary<string, object> elements, Player player, NetmsgConnection connection)
        {
            // The agent's UserData is replaced outright, and its PlayerData is built from null.
            Agent agent = World.GetAgentById((int)elements["agentId"]);
            agent.UserData = new AgentDataHorse(agent);
            agent.Get<HumanAgentData>().PlayerData = new PlayerData(null);
        }
        
        /// <summary>
        /// Replays horse data and current occupancy so a late joiner sees what earlier clients
        /// already received.
        /// </summary>
        private void SyncNewPlayer(Player player)
        {
            foreach (var horse in HorsesSpawned)
            {
                // Sends only the id; the receiver rebuilds the horse data on its own side.
                SendHorseData.SendToClient(player, horse.Agent.Id);
            }

            foreach (var occupant in Occupants)
            {
                // Each spot sends its current state to the joining player alone, not to everyone.
                occupant.Value.SendToPlayer(player);
            }
        }

        private void UpdatePosition(float time)
        {
            foreach (KeyValuePair<Agent, AgentSpot> occupant in Occupants)
            {
                occupant.Value.SetAgentPosition();
            }
        }

        public void Add(AgentSpot spot)
        {
            AgentSpots.Add(spot);
        }

        public void Remove(AgentSpot spot)
        {
            // ContainsValue and the lookup below each scan the whole map, because the map is keyed
            // by agent rather than by spot.
            if (Occupants.ContainsValue(spot))
            {
                // Finds the agent sitting in the spot by value, since the dictionary is keyed by
                // agent.
                Occupants.Remove(Occupants.FirstOrDefault(x => x.Value == spot).Key);
            }
            // The spot leaves the list whether or not it was occupied, so Trigger can no longer
            // pick it.
            AgentSpots.Remove(spot);
        }
        
        internal void Trigger(Agent agent)
        {
            if (Occupants.ContainsKey(agent))
                return;

            // Positions are listed in AgentSpots order, so the returned index picks the matching
            // spot.
            var spotPositions = AgentSpots.ConvertAll(x => x.GetPosition().Translation);

            // Only spots within 2 units are candidates; -1 means none was near enough.
            int spotPosition = GeomHelper.GetClosestPosition(agent.Position.Translation, spotPositions, 2f);
            if (spotPosition == -1)
                return;
            // Mount receives the agent as is; whether the chosen spot already has an occupant is
            // not checked here.
            AgentSpots[spotPosition].Mount(agent);
        }
        
        private class SendHorseDataNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _agentId;
            private CarryAgents _carryAgents;

            public SendHorseDataNetworkAction(CarryAgents carryAgents)
            {
                _carryAgents = carryAgents;
                // 16 bits hold horse agent ids 0 to 65535, a wider range than the 10-bit agent ids
                // of the mount message.
                _agentId = new IntNetworkElementBits(this, 16);
            }

            public override string Name
            {
                get { return "SendHorseData"; }
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                BelroTo.NotImplemented();
                if (connection != NetmsgConnection.ToClient)
                    throw new Exception("Client-only method");
                Agent agent = World.GetAgentById(_agentId.Value);
                agent.UserData = new AgentDataHorse(agent);
                agent.Get<HumanAgentData>().PlayerData = new PlayerData(null);
            }
        }

        private class SendMountNetworkAction : AbstractNetmsgAction
        {
            private BoolNetworkElement _mount;
            private IntNetworkElementBits _child;
            private IntNetworkElementBits _parent;
            private CarryAgents _carryAgents;
            private IntNetworkElementBits _spotId;

            public SendMountNetworkAction(CarryAgents carryAgents)
            {
                _carryAgents = carryAgents;
                // Agent ids fit 0 to 1023 and spot indices 0 to 31 in these fields.
                _child = new IntNetworkElementBits(this, 10);
                _parent = new IntNetworkElementBits(this, 10);
                _spotId = new IntNetworkElementBits(this, 5);
                _mount = new BoolNetworkElement(this);
            }

            public override string Name
            {
                get { return "SendMount"; }
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                BelroTo.NotImplemented();
                if (connection != NetmsgConnection.ToClient)
                    throw new Exception("Client-only method");
                // Field values come from the received message; the steps match ReceiveSendMount,
                // with typed fields instead of a dictionary.
                Agent child = World.GetAgentById(_child.Value);
                Agent parent = World.GetAgentById(_parent.Value);
                int spotId = _spotId.Value;
                bool mount = _mount.Value;
                if (Network.IsClient)
                {
                    // A spot index past the end of the parent's list throws, even though 5 bits
                    // allow indices up to 31.
                    AgentSpot agentSpot = parent.Get<HumanAgentData>().AgentSpots[spotId];
                    if (mount)
                    {
                        agentSpot.Mount(child);
                        return;
                    }
                    agentSpot.UnMount();
                }
            }
        }

    }
}
