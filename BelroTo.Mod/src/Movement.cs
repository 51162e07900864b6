/*
 * Keeps at most one MovementRestriction per agent and calls each one's Check on every battle
 * frame. A restriction whose Agent has become null after its check is dropped from the map.
 */
using System.Collections.Generic;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class Movement
    {
        public Dictionary<Agent, MovementRestriction> MovementRestrictions = new Dictionary<Agent, MovementRestriction>();
        public Movement()
        {
            BattleEvent.BattleFrameStarted(CheckMovement);
        }

        private void CheckMovement(float time)
        {
            // Looping over a copy allows entries to be removed inside the loop without
            // invalidating the enumeration of the live dictionary.
            foreach (var pair in new Dictionary<Agent, MovementRestriction>(MovementRestrictions))
            {
                pair.Value.Check(time);
                if(pair.Value.Agent == null)
                    MovementRestrictions.Remove(pair.Key);
            }
        }

        internal MovementRestriction GetAgentRestriction(Agent agent)
        {
            if (MovementRestrictions.ContainsKey(agent))
                return MovementRestrictions[agent];
            return null;
        }

        /// <summary>
        /// Adding for an agent that already has a restriction replaces the old one.
        /// </summary>
        internal void AddRestriction(Agent agent, MovementRestriction movementRestriction)
        {
            if (MovementRestrictions.ContainsKey(agent))
                MovementRestrictions[agent] = movementRestriction;
            else
                MovementRestrictions.Add(agent, movementRestriction);
        }
    }
}
