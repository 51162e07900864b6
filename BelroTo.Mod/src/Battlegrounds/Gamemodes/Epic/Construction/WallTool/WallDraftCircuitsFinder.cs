using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction.WallTool
{
    /// <summary>
    /// Finds the closed wall rings of a draft: the corners and segments form a plane graph, and
    /// each bounded face of it is a circuit, listed as corner ids in order around the face. Faces
    /// are traced by always taking the next segment clockwise at each corner; the traced face with
    /// negative area (the outside of each ring) is left out.
    /// </summary>
    internal static class WallDraftCircuitsFinder
    {
        public static List<int[]> GetCircuits(WallDraft draft)
        {
            var neighbours = new Dictionary<int, List<int>>();
            foreach (var segment in draft.Segments.Values)
            {
                if (segment.CornerA == segment.CornerB)
                    continue;
                AddNeighbour(neighbours, segment.CornerA, segment.CornerB);
                AddNeighbour(neighbours, segment.CornerB, segment.CornerA);
            }

            // Neighbours sorted by angle let the next edge of a face be found by index.
            foreach (var pair in neighbours)
            {
                var from = draft.Corners[pair.Key];
                pair.Value.Sort((a, b) => Angle(from, draft.Corners[a]).CompareTo(Angle(from, draft.Corners[b])));
            }

            var circuits = new List<int[]>();
            var visited = new HashSet<Tuple<int, int>>();
            foreach (var start in neighbours)
            {
                foreach (var next in start.Value)
                {
                    if (visited.Contains(Tuple.Create(start.Key, next)))
                        continue;

                    var face = new List<int>();
                    int from = start.Key, to = next;
                    while (visited.Add(Tuple.Create(from, to)))
                    {
                        face.Add(from);
                        var around = neighbours[to];
                        // The edge after (from -> to) is the one that comes right before the way
                        // back to 'from' in the angular order at 'to'.
                        int back = around.IndexOf(from);
                        int following = around[(back - 1 + around.Count) % around.Count];
                        from = to;
                        to = following;
                    }

                    if (face.Count >= 3 && SignedArea(face, draft.Corners) > 0)
                        circuits.Add(face.ToArray());
                }
            }
            return circuits;
        }

        private static void AddNeighbour(Dictionary<int, List<int>> neighbours, int a, int b)
        {
            if (!neighbours.TryGetValue(a, out var list))
                neighbours[a] = list = new List<int>();
            if (!list.Contains(b))
                list.Add(b);
        }

        private static double Angle(Vector3 from, Vector3 to)
        {
            return Math.Atan2(to.Y - from.Y, to.X - from.X);
        }

        private static double SignedArea(List<int> face, Dictionary<int, Vector3> corners)
        {
            double area = 0;
            for (int i = 0; i < face.Count; i++)
            {
                var a = corners[face[i]];
                var b = corners[face[(i + 1) % face.Count]];
                area += (double)a.X * b.Y - (double)b.X * a.Y;
            }
            return area / 2;
        }
    }
}
