namespace BelroTo.Mod
{
    /// <summary>
    /// No explicit values, so Client is 0 and Server is 1.
    /// </summary>
    public enum NetmsgConnection
    {
        Client,
        Server,

        // Other spellings callers use: received as the client / as the server
        ToClient = Client,
        ServerToClient = Client,
        ClientToClient = Client,
        ClientToClients = Client,
        InitializedClient = Client,
        AsClient = Client,
        Local = Client,
        ClientToServer = Server
    }
}
