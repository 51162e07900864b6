using System;
using System.Collections.Generic;

namespace PGNapoleonics.HexUtilities.Pathfinding
{
    /// <summary>
    /// Shortest path over the board's directed step costs, searched from both ends at once
    /// (Dijkstra forward from the start and backward from the goal). A step cost below zero
    /// means the step can't be made. Returns null when the goal can't be reached.
    /// </summary>
    public static class BidirectionalPathfinder
    {
        private static readonly Hexside[] Hexsides = (Hexside[])Enum.GetValues(typeof(Hexside));

        public static IDirectedPath FindDirectedPathFwd(IHex start, IHex goal, IBoard<IHex> board, int zoneOfControlLayer) =>
            FindDirectedPath(start, goal, board, (hex, hexside) => board.DirectedStepCost(hex, hexside, zoneOfControlLayer));

        public static IDirectedPath FindDirectedPathFwdDefaultCost(IHex start, IHex goal, IBoard<IHex> board, int zoneOfControlLayer) =>
            FindDirectedPath(start, goal, board, (hex, hexside) => board.DirectedStepDefaultCost(hex, hexside, zoneOfControlLayer));

        private static Hexside Opposite(Hexside hexside) => (Hexside)(((int)hexside + 3) % 6);

        private sealed class Search
        {
            public readonly Dictionary<HexCoords, int> Cost = new Dictionary<HexCoords, int>();
            /// <summary>
            /// Forward: the side of the previous hex through which the hex is entered.
            /// Backward: the side of the hex through which the path goes on towards the goal.
            /// </summary>
            public readonly Dictionary<HexCoords, Hexside> Exit = new Dictionary<HexCoords, Hexside>();
            public readonly IPriorityQueue<int, HexCoords> Queue = new HeapPriorityQueue<int, HexCoords>();

            public Search(HexCoords origin)
            {
                Cost[origin] = 0;
                Queue.Enqueue(0, origin);
            }
        }

        private static IDirectedPath FindDirectedPath(IHex start, IHex goal, IBoard<IHex> board, Func<IHex, Hexside, int> stepCost)
        {
            if (start == null || goal == null)
                return null;

            var forward = new Search(start.HexCoords);
            var backward = new Search(goal.HexCoords);
            int best = start.HexCoords == goal.HexCoords ? 0 : int.MaxValue;
            HexCoords meeting = start.HexCoords;

            // Stops once no unsettled hex of either side can give a cheaper meeting.
            while (forward.Queue.TryPeek(out var nextForward) && backward.Queue.TryPeek(out var nextBackward)
                   && (long)nextForward.Key + nextBackward.Key < best)
            {
                bool isForward = nextForward.Key <= nextBackward.Key;
                Search search = isForward ? forward : backward, other = isForward ? backward : forward;
                search.Queue.TryDequeue(out var item);
                if (item.Key > search.Cost[item.Value])
                    continue;

                foreach (Hexside hexside in Hexsides)
                {
                    HexCoords neighbour = item.Value.GetNeighbour(hexside);
                    if (!board.IsOnboard(neighbour))
                        continue;

                    // Backward, the step runs from the neighbour into the dequeued hex.
                    Hexside exit = isForward ? hexside : Opposite(hexside);
                    int cost = stepCost(board[isForward ? item.Value : neighbour], exit);
                    if (cost < 0)
                        continue;

                    int total = item.Key + cost;
                    if (search.Cost.TryGetValue(neighbour, out int known) && known <= total)
                        continue;

                    search.Cost[neighbour] = total;
                    search.Exit[neighbour] = exit;
                    search.Queue.Enqueue(total, neighbour);

                    if (other.Cost.TryGetValue(neighbour, out known) && (long)total + known < best)
                    {
                        best = total + known;
                        meeting = neighbour;
                    }
                }
            }

            if (best == int.MaxValue)
                return null;

            var steps = new List<(HexCoords Coords, Hexside Entry)>();
            for (var coords = meeting; coords != start.HexCoords; coords = coords.GetNeighbour(Opposite(forward.Exit[coords])))
                steps.Insert(0, (coords, forward.Exit[coords]));
            for (var coords = meeting; coords != goal.HexCoords; )
            {
                Hexside exit = backward.Exit[coords];
                coords = coords.GetNeighbour(exit);
                steps.Add((coords, exit));
            }

            var path = new DirectedPath(start, default(Hexside), 0, null);
            foreach (var step in steps)
                path = new DirectedPath(board[step.Coords], step.Entry, path.TotalCost + stepCost(path.PathStep.Hex, step.Entry), path);
            return path;
        }
    }
}
