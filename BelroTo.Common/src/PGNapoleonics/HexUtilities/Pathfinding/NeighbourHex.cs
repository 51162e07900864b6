namespace PGNapoleonics.HexUtilities.Pathfinding
{
    /// <summary>
    /// A hex of a path and the side of the previous hex through which the path entered it.
    /// </summary>
    public struct NeighbourHex
    {
        public NeighbourHex(IHex hex, Hexside hexsideExit)
        {
            Hex = hex;
            HexsideExit = hexsideExit;
        }

        public IHex Hex { get; }
        public Hexside HexsideExit { get; }
    }
}
