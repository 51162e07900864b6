namespace BelroTo.Sdk.Internals
{
    /// <summary>
    /// Defines how an agent action is synchronized over the network.
    /// </summary>
    public enum AgentActionNetworkMode : int
    {
        /// <summary>
        /// Inherit network mode from the mapped action.
        /// </summary>
        Inherit = -1,

        /// <summary>
        /// This action will use implicit authority.
        /// </summary>
        None = 0,

        /// <summary>
        /// This action is prediction-based, and is not predetermined.
        /// </summary>
        Prediction = (1 << 0),

        /// <summary>
        /// This action is between multiple machines over a network.
        /// </summary>
        Replication = (1 << 1)
    }
}
