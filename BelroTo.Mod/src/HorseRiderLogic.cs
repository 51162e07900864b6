/*
 * UpdateRiderState reads the agent's HorseAgentData component into a local.
 */
using BelroTo.Mod.Battlegrounds.Logic.Combat.Horses;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class HorseRiderLogic
    {
        public void UpdateRiderState(Agent agent)
        {
            var horseAgentData = agent.Get<HorseAgentData>();
        }
    }
}
