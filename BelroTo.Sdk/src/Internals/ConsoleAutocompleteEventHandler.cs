namespace BelroTo.Sdk.Internals
{
    /// <summary>
    /// Represents the console autocomplete function hook.
    /// </summary>
    /// <param name="text">The original text.</param>
    public delegate void ConsoleAutocompleteEventHandler(ref string text);
}
