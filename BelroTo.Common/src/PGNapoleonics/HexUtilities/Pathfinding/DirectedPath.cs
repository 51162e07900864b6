using System.Collections;
using System.Collections.Generic;

namespace PGNapoleonics.HexUtilities.Pathfinding
{
    /// <summary>
    /// One step of a path, linked back to the steps before it. Enumerating yields the steps from
    /// the start up to and including this one.
    /// </summary>
    internal sealed class DirectedPath : IDirectedPath
    {
        public DirectedPath(IHex hex, Hexside hexsideExit, int totalCost, DirectedPath pathSoFar)
        {
            PathStep = new NeighbourHex(hex, hexsideExit);
            TotalCost = totalCost;
            TotalSteps = pathSoFar == null ? 0 : pathSoFar.TotalSteps + 1;
            PathSoFar = pathSoFar;
        }

        public Hexside HexsideExit => PathStep.HexsideExit;
        public HexCoords StepCoords => PathStep.Hex.HexCoords;
        public int TotalCost { get; }
        public int TotalSteps { get; }
        public NeighbourHex PathStep { get; }
        public IDirectedPath PathSoFar { get; }

        public IEnumerator<IDirectedPath> GetEnumerator()
        {
            var steps = new Stack<IDirectedPath>();
            for (IDirectedPath step = this; step != null; step = step.PathSoFar)
                steps.Push(step);
            return steps.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
