namespace BelroTo.Sdk.Internals
{
    /// <summary>
    /// Represents the method that handles a change of an agent's action on a channel.
    /// </summary>
    public delegate void AgentActionChangedEventHandler(Agent agent, int channel, AgentAction action);
}
