namespace PGNapoleonics.HexUtilities.Pathfinding
{
    /// <summary>
    /// A priority and the value queued under it.
    /// </summary>
    public struct HexKeyValuePair<TKey, TValue>
    {
        public HexKeyValuePair(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        public TKey Key { get; }
        public TValue Value { get; }
    }
}
