namespace BelroTo.Mod
{
    /// <summary>
    /// Handle of a task in CancelableTaskPool: the slot (block, index in block) and the use count
    /// of that slot. Sequence 0 is the default value and names no task.
    /// </summary>
    struct CancelableTaskId
    {
        public uint sequence;
        public int blockIndex;
        public byte chunkIndex;
    }
}
