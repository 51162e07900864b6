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
        Replication = (1 << 1),

        // Other spellings callers use
        Default = Inherit,
        Standard = Inherit,
        UseSmallest = Inherit,
        Init = Inherit,
        Local = None,
        NoNetwork = None,
        NetworkMode_Me = None,
        Predicted = Prediction,
        Client = Prediction,
        All = Replication,
        Full = Replication,
        Always = Replication,
        Server = Replication,
        StartAndStop = Replication,
        Synchronized = Replication,
        AllClients = Replication,
        NetworkSpreadToClients = Replication,
        Remote = Replication,
        NetworkMode_AllExceptMe = Replication,
    }
}
