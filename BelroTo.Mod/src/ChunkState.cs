namespace BelroTo.Mod
{
    /// <summary>
    /// What GrassChunk.UpdateState did this call.
    /// </summary>
    public enum ChunkState
    {
        Loaded,
        Unloaded,
        Unchanged
    }
}
