using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Sdk.Internals
{
    /// <summary>
    /// Represents the method that handles a change of the player controlling an agent.
    /// </summary>
    public delegate void AgentControlChangedEventHandler(Agent agent, Player oldPlayer, Player newPlayer);
}
