/*
 * Agent subclass holding one public Transform field and no behavior.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Agents
{
    internal class EpicAiAgent : AbstractEpicAgent
    {
        public Transform Position;
    }
}
