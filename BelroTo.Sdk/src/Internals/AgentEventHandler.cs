namespace BelroTo.Sdk.Internals
{
    /// <summary>
    /// Represents the method that handles an event of an agent.
    /// </summary>
    public delegate void AgentEventHandler(Agent agent);
}
