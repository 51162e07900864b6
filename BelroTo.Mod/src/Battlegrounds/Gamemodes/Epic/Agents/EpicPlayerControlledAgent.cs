/*
 * Agent subclass that holds a settable reference to an engine Agent object.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Agents
{
    internal class EpicPlayerControlledAgent : AbstractEpicAgent
    {
        public Agent EngineAgent { get; set; }

        public void SpawnAgent(EpicCharacter character)
        {
        }
    }
}
