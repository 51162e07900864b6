/*
 * Geometry helpers for the wall tool. They turn prop drafts into visible entities, find which wall
 * segment the camera looks at, space wall props evenly between two corners, and compare two corner
 * loops for shared edges. Every method is static except the two index helpers, and none keeps
 * state between calls. FillSegmentWithWalls reads the prop type and length from
 * WallToolPlacingCorners, and the drafts it yields are what Visualize turns into entities.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction.WallTool
{
    class WallHelper
    {
        /// <summary>
        /// Creates one visual entity per draft, in draft order, from the model the draft's type
        /// holds for its ModelId. Callers in this tool later remove these entities with
        /// SuperKludge.RemoveEntity.
        /// </summary>
        public static List<Entity> Visualize(List<PropDraft> drafts)
        {
            var res = new List<Entity>();
            foreach (var draft in drafts)
            {
                res.Add(SuperKludge.CreateVisualEntityFromBlueprint(draft.Type.ModelById(draft.ModelId),
                    draft.Position));
            }
            return res;
        }

        /// <summary>
        /// Casts a level ray from the viewer 10 units along the flattened view direction and tests
        /// it in 2D against every segment of the draft; the hit nearest the viewer wins. For hits
        /// at distances 4 and 7, the segment hit at 4 is returned. With no hit it returns -1 and
        /// sets intersectionPoint to Vector3.Zero.
        /// </summary>
        public static int GetFocusedSegment(IWallDraft draft, out Vector3 intersectionPoint)
        {
            Vector3 viewerDir = Camera.ViewerPosition.Forward;
            // Dropping the vertical part keeps the ray level, so looking up or down does not
            // change which wall is picked.
            viewerDir.Z = 0;
            viewerDir = viewerDir.Normalize();
            Vector3 rayEnd = Camera.ViewerPosition.Translation + viewerDir * 10;
            
            int focusedSegment = -1;
            float distanceToIntersection = 0;
            Vector3 interPoint = Vector3.Zero;
            foreach (var segment in draft.Segments)
            {
                Vector3 tempIntersectionPoint;
                if (GeomHelper.FindLineIntersection2D(Camera.ViewerPosition.Translation, rayEnd,
                    draft.Corners[segment.Value.CornerA], draft.Corners[segment.Value.CornerB],
                    out tempIntersectionPoint))
                {
                    var length = GeomHelper.GetDistance2D(Camera.ViewerPosition.Translation, tempIntersectionPoint);
                    // The -1 check takes the first hit at any distance. Later hits replace it only
                    // when strictly closer, so on a tie the earlier segment stays.
                    if (focusedSegment == -1 || distanceToIntersection > length)
                    {
                        distanceToIntersection = length;
                        focusedSegment = segment.Key;
                        interPoint = tempIntersectionPoint;
                    }
                }
            }
            intersectionPoint = interPoint;
            return focusedSegment;
        }
        
        /// <summary>
        /// Lazily yields evenly spaced wall drafts from start to end: the first and last props sit
        /// half a prop length inside each end, and the rest are spread between them. On flat
        /// ground, a 25-unit segment with a prop length of 10 gives propNumber 3: props centre at 5
        /// and 20, step is 15 / 2 = 7.5, and one middle prop sits at 12.5. The first and last
        /// drafts are always yielded, so even a segment shorter than one prop gets two drafts.
        /// </summary>
        public static IEnumerable<PropDraft> FillSegmentWithWalls(Vector3 start, Vector3 end)
        {
            float propLength = WallToolPlacingCorners.TempLength;
            PropType tempType = WallToolPlacingCorners.TempWallType;
            
            float segmentLength = GeomHelper.GetDistance2D(start, end);
            int propNumber = (int) (segmentLength / propLength) + 1;
            // The direction is flattened and renormalised so the rotation built from right,
            // forward and up keeps walls upright on sloped segments.
            Vector3 right = (end - start).Normalize();
            right.Z = 0;
            right = right.Normalize();
            Vector3 up = new Vector3(0, 0, 1);
            Vector3 forward = up.Cross(right);

            var firstElementPos = start + right * propLength / 2;
            var lastElementPos = end - right * propLength / 2;
            yield return PropDraft.Create(new Transform(Quaternion.FromVectors(right, forward, up),
                GeomHelper.ToGround(firstElementPos, false)), tempType, 0);
            
            // With two or fewer props no middle prop is placed, and the zero step avoids dividing
            // by propNumber - 1, which would be zero when propNumber is 1.
            float step = propNumber <= 2 ? 0 : GeomHelper.GetDistance(firstElementPos, lastElementPos, false) / (propNumber - 1);
            for (int i = 1; i < propNumber - 1; i++)
            {
                yield return PropDraft.Create(new Transform(Quaternion.FromVectors(right, forward, up),
                    GeomHelper.ToGround(firstElementPos + right * step * i, false)), tempType, 0);
            }
            yield return PropDraft.Create(new Transform(Quaternion.FromVectors(right, forward, up),
                GeomHelper.ToGround(lastElementPos, false)), tempType, 0);
        }

        /// <summary>
        /// Compares two corner sequences and collects each edge they share, including the closing
        /// edge from the last element back to the first. It returns null when no edge is shared or
        /// when no corner or more than two corners appear only once among the shared edges.
        /// </summary>
        public static int[] MergeCircuits(int[] a, int[] b)
        {
            List<int> commonEdge = new List<int>();       
            // Each consecutive pair of a is checked against the consecutive pairs of b; the break
            // means this inner loop adds a shared edge at most once.
            for (int i = 0; i < a.Length - 1; i++)
            {
                int a1 = a[i];
                int a2 = a[i + 1];
                
                for (int p = 0; p < b.Length - 1; p++)
                {
                    int b1 = b[p];
                    int b2 = b[p + 1];
                    if (SameEdge(a1, a2, b1, b2))
                    {
                        commonEdge.Add(a1);
                        commonEdge.Add(a2);
                        break;
                    }
                }
                
                // The same edge of a is also checked against b's closing edge, from its first
                // element to its last.
                if (SameEdge(a1, a2, b[0], b[b.Length - 1]))
                {
                    commonEdge.Add(a1);                     
                    commonEdge.Add(a2);                     
                }
            }
            
            // Next, a's closing edge is checked against b's consecutive pairs, and below that the
            // two closing edges are checked against each other.
            for (int p = 0; p < b.Length - 1; p++)
            {
                int b1 = b[p];
                int b2 = b[p + 1];
                if (SameEdge(a[0], a[a.Length - 1], b1, b2))
                {
                    commonEdge.Add(b1);                     
                    commonEdge.Add(b2);                     
                    break;
                }
            }
            
            if (SameEdge(a[0], a[a.Length - 1], b[0], b[b.Length - 1]))
            {
                commonEdge.Add(a[0]);
                commonEdge.Add(a[a.Length - 1]);
            }

            if (commonEdge.Count == 0)
            {
                return null;
            }
            
            // Counts how often each corner appears in the shared edges. In a run of shared edges,
            // inner corners belong to two edges and the two ends to one: shared edges 2-3 and 3-4
            // give counts 2:1, 3:2, 4:1.
            Dictionary<int, int> count = new Dictionary<int, int>();
            foreach (var n in commonEdge)
            {
                int foundCnt;
                if (count.TryGetValue(n, out foundCnt))
                {
                    count[n] = foundCnt + 1;
                }
                else
                {
                    count[n] = 1;
                }
            }

            List<int> uniqueCorners = count.Where((pair) => pair.Value == 1).Select((pair) => pair.Key).ToList();
            // Zero, or more than two, corners used once means the shared edges do not form one
            // open run.
            if (uniqueCorners.Count > 2 || uniqueCorners.Count == 0)
            {
                return null;
            }
            
            var commonCorners = count.Where((pair) => pair.Value == 2).Select((pair) => pair.Key);

            List<int> res = new List<int>();
            res.Add(uniqueCorners[0]);
            
            
            return null;
        }
        
        /// <summary>
        /// Edges are undirected: 1-2 matches both 1-2 and 2-1.
        /// </summary>
        private static bool SameEdge(int a1, int a2, int b1, int b2)
        {
            return a1 == b1 && a2 == b2 || a1 == b2 && a2 == b1;
        }

        /// <summary>
        /// Wraps past the end, treating the array as a loop: for a length-4 array, index 3 gives 0.
        /// </summary>
        int NextIndex(int[] a, int index)
        {
            if (index == a.Length - 1)
            {
                return 0;
            }
            return index + 1;
        }
        
        /// <summary>
        /// Wraps before the start: for a length-4 array, index 0 gives 3.
        /// </summary>
        int PrevIndex(int[] a, int index)
        {
            if (index == 0)
            {
                return a.Length - 1;
            }
            return index - 1;
        }
    }
}
