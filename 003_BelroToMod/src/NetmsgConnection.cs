namespace BelroTo.Mod
{
    /// <summary>
    /// No explicit values, so Client is 0 and Server is 1.
    /// </summary>
    public enum NetmsgConnection
    {
        Client,
        Server
    }
}
