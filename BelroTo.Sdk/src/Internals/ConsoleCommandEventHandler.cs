namespace BelroTo.Sdk.Internals
{
    /// <summary>
    /// Represents the console command function hook.
    /// </summary>
    /// <param name="text">The command that executed.</param>
    public delegate void ConsoleCommandEventHandler(string text);
}
