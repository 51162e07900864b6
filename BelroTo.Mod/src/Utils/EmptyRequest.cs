namespace BelroTo.Mod
{
    /// <summary>
    /// Empty JSON body for POST requests whose parameters are all in the query string.
    /// </summary>
    internal class EmptyRequest
    {
    }
}
