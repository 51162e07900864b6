/*
 * Path contract: each node holds its step, exit side, running cost and step count, links to
 * another IDirectedPath through PathSoFar, and enumerates as IDirectedPath nodes.
 */
using System.Collections.Generic;
using PGNapoleonics.HexUtilities.Common;

namespace PGNapoleonics.HexUtilities.Pathfinding
{
    public interface IDirectedPath : IEnumerable<IDirectedPath>
    {
        #region Methods and Properties

        Hexside HexsideExit { get; }
        HexCoords StepCoords { get; }
        int TotalCost { get; }
        int TotalSteps { get; }
        NeighbourHex PathStep { get; }
        IDirectedPath PathSoFar { get; }
        #endregion
    }

}
