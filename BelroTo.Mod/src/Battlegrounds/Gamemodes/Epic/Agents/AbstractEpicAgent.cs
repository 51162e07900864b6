/*
 * Empty abstract base class, the common parent of agent types.
 */
using BelroTo.Sdk;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Agents
{
    internal abstract class AbstractEpicAgent
    {
    }
}
