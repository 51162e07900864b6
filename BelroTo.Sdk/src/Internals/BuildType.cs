namespace BelroTo.Sdk.Internals
{
    /// <summary>
    /// Supported build configurations.
    /// </summary>
    public enum BuildType
    {
        /// <summary>
        /// Order gives the implicit values Debug 0, Dev 1, Release 2.
        /// </summary>
        Debug,
        Dev,
        Release,
        Beta
    }
}
