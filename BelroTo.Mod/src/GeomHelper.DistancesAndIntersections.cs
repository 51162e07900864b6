/*
 * Provides angle, distance, closest-point and intersection math for points, segments, planes,
 * triangles, polygons and axis-aligned boxes. Every method with 2D in its name takes Vector3 but
 * reads only X and Y. Polygons are vertex arrays treated as closed, and the polygon methods wrap
 * the last vertex back to the first. DistancePolygonPolygon calls PolygonIntersectsPolygon2D,
 * which calls LineIntersectsPolygon and PointInPolygon, and those rest on LinesIntersect2D;
 * CheckLineBox and LineBoxDistanceSq share GetIntersection and InBox. The methods here keep no
 * state.
 */
namespace BelroTo.Mod
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using global::BelroTo.Sdk.Internals;

    internal static partial class GeomHelper
    {
        #region Public Methods

        /// <summary>
        /// Returns the acos of the dot of the two unit vectors; there is no zero-length guard as in
        /// the 2D version, and Normalize leaves a zero vector zero, so a zero input makes the dot
        /// 0.
        /// </summary>
        public static float GetAngleDifference(this Vector3 aV, Vector3 bV)
        {
            var angle = MathHelper.SafeAcos(aV.Normalize().Dot(bV.Normalize()));
            return (float) (Math.PI > angle ? angle : Math.PI * 2 - angle);
        }

        public static float GetAngleDifferenceInDegrees(this Vector3 aV, Vector3 bV)
        {
            return Mathf.Degrees(GetAngleDifference(aV, bV));
        }

        /// <summary>
        /// Only a negative dot fails, so a point exactly on the plane counts as in front: with
        /// planePoint at the origin and normal (0,0,1), any point with Z=0 gives true.
        /// </summary>
        public static bool IsInFrontOf(this Vector3 pointToTest, Vector3 planePoint, Vector3 normal)
        {
            var direction = (pointToTest - planePoint).Dot(normal);

            return !(direction < 0);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Distances use X and Y only, and an empty list gives -1 with distance 0. Aggregate keeps
        /// p2 on a tie, so of two different points at equal distance the later wins, but IndexOf
        /// reports the first entry equal to the winner, so exact duplicates give the earliest
        /// index.
        /// </summary>
        public static int GetClosestPosition(Vector3 point, List<Vector3> checkPoints, out float distance)
        {
            if (checkPoints.Count == 0)
            {
                distance = 0;
                return -1;
            }

            var shortestPair = checkPoints.Select(
                    p => new
                             {
                                 Point = p,
                                 Distance2 = (point.X - p.X) * (point.X - p.X) + (point.Y - p.Y) * (point.Y - p.Y)
                             }).Aggregate(
                    (p1, p2) =>
                    p1.Distance2 < p2.Distance2 ? p1 : p2);
            // The root is taken once, on the winner only, since squared distances sort the same
            // way as true ones.
            distance = Mathf.Sqrt(shortestPair.Distance2);
            return checkPoints.IndexOf(shortestPair.Point);
        }

        /// <summary>
        /// Same nearest search as the overload above, but gives -1 when the nearest XY distance
        /// exceeds maxDistance; a distance equal to maxDistance still counts.
        /// </summary>
        public static int GetClosestPosition(Vector3 point, List<Vector3> checkPoints, float maxDistance)
        {
            if (checkPoints.Count == 0)
            {
                return -1;
            }

            var shortestPair = checkPoints.Select(
                    p => new
                             {
                                 Point = p,
                                 Distance2 = (point.X - p.X) * (point.X - p.X) + (point.Y - p.Y) * (point.Y - p.Y)
                             }).Aggregate(
                    (p1, p2) =>
                    p1.Distance2 < p2.Distance2 ? p1 : p2);

            return Mathf.Sqrt(shortestPair.Distance2) <= maxDistance ? checkPoints.IndexOf(shortestPair.Point) : -1;
        }

        /// <summary>
        /// With ignoreZ the distance is measured in the XY plane only.
        /// </summary>
        public static float GetDistance(this Vector3 a, Vector3 b, bool ignoreZ = false)
        {
            if (ignoreZ)
            {
                return (new Vector2(a.X, a.Y) - new Vector2(b.X, b.Y)).Length();
            }
            else
            {
                return (a - b).Length();
            }
        }

        /// <summary>
        /// The line is infinite, so the hit may lie behind linePoint or past linePoint + lineVec.
        /// Example: linePoint (0,0,5), lineVec (0,0,-1), plane through the origin with normal
        /// (0,0,1): length is -5, the dot is -1, the ratio 5 gives (0,0,0). The normal need not be
        /// unit length, as its scale cancels in the ratio.
        /// </summary>
        public static bool LinePlaneIntersection(
            out Vector3 intersection,
            Vector3 linePoint,
            Vector3 lineVec,
            Vector3 planeNormal,
            Vector3 planePoint)
        {
            // Callers get Vector3.Zero whenever the method returns false.
            intersection = Vector3.Zero;

            var length = (planePoint - linePoint).Dot(planeNormal);

            // calculate the distance between the linePoint and the line-plane intersection point
            var dotNumerator = lineVec.Dot(planeNormal);

            // Only an exact zero, a line parallel to the plane, is refused; a nearly parallel line
            // passes and gives a very distant point.
            if (dotNumerator != 0)
            {
                length = length / dotNumerator;
                // The ratio is a multiple of lineVec, so it scales lineVec itself.
                intersection = linePoint + lineVec * length;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Intersects the infinite lines through each pair of points in the XY plane, writing each
        /// as A·x + B·y = C and solving the pair by Cramer's rule; Z of the result is 0. Example:
        /// (0,0)-(2,2) and (0,2)-(2,0) give A1=2, B1=-2, C1=0, A2=-2, B2=-2, C2=-4, denominator -8
        /// and the point (1,1).
        /// </summary>
        public static Vector3 LineIntersectionPoint(Vector3 ps1, Vector3 pe1, Vector3 ps2, Vector3 pe2)
        {
            // Get A,B,C of first line - points : ps1 to pe1
            var A1 = pe1.Y - ps1.Y;
            var B1 = ps1.X - pe1.X;
            var C1 = A1 * ps1.X + B1 * ps1.Y;

            // Get A,B,C of second line - points : ps2 to pe2
            var A2 = pe2.Y - ps2.Y;
            var B2 = ps2.X - pe2.X;
            var C2 = A2 * ps2.X + B2 * ps2.Y;

            // Get denominator
            var denominator = A1 * B2 - A2 * B1;

            // Parallel or coincident lines have no single solution, so the average of the four
            // endpoints is returned in place of a failure.
            if (denominator == 0)
            {
                return new Vector3((ps1.X + ps2.X + pe1.X + pe2.X) / 4, (ps1.Y + ps2.Y + pe1.Y + pe2.Y) / 4, 0);
            }

            var newX = (B2 * C1 - B1 * C2) / denominator;
            var newY = (A1 * C2 - A2 * C1) / denominator;
            return new Vector3(newX, newY, 0);
        }

        #endregion

        #region Obsolete

        /// <summary>
        /// The length of (p-lineStart)×(p-lineEnd) is twice the triangle's area, and dividing by
        /// the base length gives the distance from p to the infinite line; lineStart and lineEnd
        /// must differ, as their distance is the divisor.
        /// </summary>
        public static float DistanceLinePoint(Vector3 lineStart, Vector3 lineEnd, Vector3 p)
        {
            var v1 = p - lineStart;
            v1 = v1.Cross(p - lineEnd);
            var dist = v1.Length();
            v1 = lineStart - lineEnd;
            dist = dist / v1.Length();
            return dist;
        }

        /// <summary>
        /// Projects p onto the infinite line and measures to that foot without clamping to the
        /// segment; l2l2 is the divisor, so the two ends must differ.
        /// </summary>
        public static float DistanceLinePoint(Vector2 lineStart, Vector2 lineEnd, Vector2 p)
        {
            var l2 = lineEnd - lineStart;
            var p2 = p - lineStart;
            var p2l2 = p2.Dot(l2);
            var l2l2 = l2.Dot(l2);

            var intersection = lineStart + l2 * (p2l2 / l2l2);

            return (intersection - p).Length();
        }

        /// <summary>
        /// Clamps to the segment: a projection at or before lineStart measures to lineStart, one at
        /// or past lineEnd to lineEnd, else to the perpendicular foot. For (0,0)-(4,0), p=(6,3)
        /// gives p2l2=24 ≥ 16 and so about 3.61 to (4,0); p=(2,3) gives the foot (2,0) and 3. A
        /// zero-length segment makes p2l2 0 and takes the first branch, so it never divides.
        /// </summary>
        public static float DistanceSegmentPoint(Vector2 lineStart, Vector2 lineEnd, Vector2 p)
        {
            var l2 = lineEnd - lineStart;
            var p2 = p - lineStart;
            var p2l2 = p2.Dot(l2);

            if (p2l2 <= 0)
            {
                return (p - lineStart).Length();
            }

            var l2l2 = l2.Dot(l2);

            if (l2l2 <= p2l2)
            {
                return (p - lineEnd).Length();
            }

            var intersection = lineStart + l2 * (p2l2 / l2l2);

            return (p - intersection).Length();
        }

        #endregion

        /// <summary>
        /// The projection ratio of p along the segment passes through Mathf.Saturate before it
        /// scales the direction from lineStart, a step the Vector3 overload does not have; the ends
        /// must differ, as the squared length is the divisor.
        /// </summary>
        public static Vector2 ClosestIntersectionLinePoint(Vector2 lineStart, Vector2 lineEnd, Vector2 p)
        {
            return lineStart + (lineEnd - lineStart)
                   * Mathf.Saturate((p - lineStart).Dot(lineEnd - lineStart) / (lineEnd - lineStart).LengthSqr());
        }

        /// <summary>
        /// Returns the foot of the perpendicular on the infinite line: foundProj is the part of ap
        /// at right angles to ab, and p minus it lands on the line. Example: line (0,0,0)-(2,0,0)
        /// and p=(5,1,0) give ratio 2.5, foundProj (0,1,0) and (5,0,0), past lineEnd, as nothing
        /// clamps.
        /// </summary>
        public static Vector3 ClosestIntersectionLinePoint(Vector3 lineStart, Vector3 lineEnd, Vector3 p)
        {
            var ab = lineEnd - lineStart;
            var ap = p - lineStart;
            var foundProj = ap - ab * (ap.Dot(ab) / ab.LengthSqr());
            return p - foundProj;
        }

        public static float GetDistance2D(this Vector3 a, Vector3 b)
        {
            return (a.XY - b.XY).Length();
        }

        /// <summary>
        /// Skips the square root; enough for comparing distances, since squares keep the same
        /// order.
        /// </summary>
        public static float GetDistance2DSqr(this Vector3 a, Vector3 b)
        {
            return (a.XY - b.XY).LengthSqr();
        }

        /// <summary>
        /// The segment comes first and the point last, and Z of all three is dropped.
        /// </summary>
        public static float DistancePointLineSegment2D(Vector3 lineStart, Vector3 lineEnd, Vector3 p)
        {
            return DistanceSegmentPoint(lineStart.XY, lineEnd.XY, p.XY);
        }

        /// <summary>
        /// Gives 0 when the segments cross; otherwise the closest pair of two non-crossing planar
        /// segments always includes an endpoint, so the least of the four endpoint-to-segment
        /// distances is exact. LinesIntersect2D does not report parallel segments as crossing, but
        /// overlapping ones still come out as 0 through the endpoint distances.
        /// </summary>
        public static float DistanceLineSegmentLineSegment2D(
            Vector3 firstStart,
            Vector3 firstEnd,
            Vector3 secondStart,
            Vector3 secondEnd)
        {
            if (LinesIntersect2D(firstStart, firstEnd, secondStart, secondEnd))
            {
                return 0f;
            }
            else
            {
                return Math.Min(
                    Math.Min(
                        Math.Min(
                            DistancePointLineSegment2D(firstStart, firstEnd, secondStart),
                            DistancePointLineSegment2D(firstStart, firstEnd, secondEnd)),
                        DistancePointLineSegment2D(secondStart, secondEnd, firstStart)),
                    DistancePointLineSegment2D(secondStart, secondEnd, firstEnd));
            }
        }

        #region Internal Methods

        /// <summary>
        /// rMin and rMax are the lower-left and upper-right corners; the four edges are tested
        /// bottom, right, top, left, and only edge crossings count, so a segment wholly inside the
        /// rectangle gives false.
        /// </summary>
        public static bool LineIntersectsRect(Vector2 p1, Vector2 p2, Vector2 rMin, Vector2 rMax)
        {
            return LineIntersectsLine(p1, p2, new Vector2(rMin.X, rMin.Y), new Vector2(rMax.X, rMin.Y))
                   || LineIntersectsLine(p1, p2, new Vector2(rMax.X, rMin.Y), new Vector2(rMax.X, rMax.Y))
                   || LineIntersectsLine(p1, p2, new Vector2(rMax.X, rMax.Y), new Vector2(rMin.X, rMax.Y))
                   || LineIntersectsLine(p1, p2, new Vector2(rMin.X, rMax.Y), new Vector2(rMin.X, rMin.Y));
        }

        #endregion

        #region Methods

        /// <summary>
        /// r is the position along the first segment and s along the second, as fractions in 0..1
        /// with endpoints included; d is their shared denominator, and a zero d, parallel or
        /// collinear segments, gives false.
        /// </summary>
        private static bool LineIntersectsLine(Vector2 l1p1, Vector2 l1p2, Vector2 l2p1, Vector2 l2p2)
        {
            var q = (l1p1.Y - l2p1.Y) * (l2p2.X - l2p1.X) - (l1p1.X - l2p1.X) * (l2p2.Y - l2p1.Y);
            var d = (l1p2.X - l1p1.X) * (l2p2.Y - l2p1.Y) - (l1p2.Y - l1p1.Y) * (l2p2.X - l2p1.X);

            if (d == 0)
            {
                return false;
            }

            var r = q / d;

            q = (l1p1.Y - l2p1.Y) * (l1p2.X - l1p1.X) - (l1p1.X - l2p1.X) * (l1p2.Y - l1p1.Y);
            var s = q / d;

            if (r < 0 || r > 1 || s < 0 || s > 1)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Gives 0 on overlap, else the least XY distance over every pair of edges. nearest starts
        /// at -1 to mean none found yet; ip and jp wrap the last vertex to index 0 so closing edges
        /// are included. Both arrays must be non-empty, as the overlap test reads index 0 of each.
        /// </summary>
        public static float DistancePolygonPolygon(Vector3[] first, Vector3[] second)
        {
            if (PolygonIntersectsPolygon2D(first, second))
            {
                return 0f;
            }

            var nearest = -1f;

            for (var i = 0; i < first.Length; i++)
            {
                for (var j = 0; j < second.Length; j++)
                {
                    var ip = i == first.Length - 1 ? 0 : i + 1;
                    var jp = j == second.Length - 1 ? 0 : j + 1;
                    var distance = DistanceLineSegmentLineSegment2D(first[i], first[ip], second[j], second[jp]);
                    if (distance < nearest || nearest < 0)
                    {
                        nearest = distance;
                    }
                }
            }

            return nearest;
        }

        /// <summary>
        /// Only poly2[0..2] are used, as one triangle. Each edge of poly is cast from its start
        /// vertex with the edge itself as the direction, so the limit of 1 keeps the hit on that
        /// edge. If no edge pierces the triangle, the result falls back to XY containment of either
        /// polygon's vertices in the other.
        /// </summary>
        public static bool PolygonIntersectsPolygon3D(Vector3[] poly, Vector3[] poly2)
        {
            var closedPoly = poly.ToList();
            // Repeats the first vertex so that the pair closedPoly[i], closedPoly[i + 1] also covers
            // the closing edge.
            closedPoly.Add(poly[0]);
            // closedPoly has one more entry than poly, so i + 1 stays in range for every i.
            for (var i = 0; i < poly.Count(); i++)
            {
                var hit = TriangleIntersection3D(
                    poly2[0],
                    poly2[1],
                    poly2[2],
                    closedPoly[i + 1] - closedPoly[i],
                    closedPoly[i],
                    1f);
                if (hit != null)
                {
                    return true;
                }
            }

            return poly2.Any(vertex => PointInPolygon(vertex, poly)) || poly.Any(vertex => PointInPolygon(vertex, poly2));
        }

        /// <summary>
        /// True when any edge of poly crosses poly2 in XY or any vertex of one lies inside the
        /// other.
        /// </summary>
        public static bool PolygonIntersectsPolygon2D(Vector3[] poly, Vector3[] poly2)
        {
            var closedPoly = poly.ToList();
            closedPoly.Add(poly[0]);
            for (var i = 0; i < poly.Count(); i++)
                if (LineIntersectsPolygon(closedPoly[i], closedPoly[i + 1], poly2) || PointInPolygon(poly[i], poly2))
                {
                    return true;
                }

            // Covers one polygon lying wholly inside the other, where no edges cross.
            return poly2.Any(vertex => PointInPolygon(vertex, poly)) || poly.Any(vertex => PointInPolygon(vertex, poly2));
        }

        /// <summary>
        /// True when segment p-p2 crosses any edge of poly in XY, the closing edge included;
        /// parallel edges never count, as LinesIntersect2D refuses them.
        /// </summary>
        public static bool LineIntersectsPolygon(Vector3 p, Vector3 p2, Vector3[] poly)
        {
            var closedPoly = poly.ToList();
            closedPoly.Add(poly[0]);
            for (var i = 0; i < poly.Count(); i++)
            {
                if (LinesIntersect2D(p, p2, closedPoly[i], closedPoly[i + 1]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same test without copying the list: the loop covers consecutive edges and the final call
        /// adds the closing edge. The list must not be empty, as poly[0] and poly[Count - 1] are
        /// read.
        /// </summary>
        public static bool LineIntersectsPolygon(Vector3 p, Vector3 p2, List<Vector3> poly)
        {
            for (var i = 0; i < poly.Count - 1; i++)
            {
                if (LinesIntersect2D(p, p2, poly[i], poly[i + 1]))
                {
                    return true;
                }
            }

            return LinesIntersect2D(p, p2, poly[0], poly[poly.Count - 1]);
        }

        /// <summary>
        /// Even-odd test in XY: it flips result for each edge that spans p.X and lies above p,
        /// counting the crossings of a ray going up along +Y. Fewer than three vertices give false.
        /// Example: square (0,0),(2,0),(2,2),(0,2) with p=(1,1): bottom and top span X=1 but only
        /// the top lies above p, one flip, so true.
        /// </summary>
        public static bool PointInPolygon(Vector3 p, Vector3[] poly)
        {
            Vector3 p1, p2;
            var result = false;

            if (poly.Length < 3)
            {
                return result;
            }

            // Starting from the last vertex makes the first pass handle the closing edge; Z is set
            // to 0 so only XY matters.
            var oldPoint = new Vector3(poly[poly.Length - 1].X, poly[poly.Length - 1].Y, 0);

            for (var i = 0; i < poly.Length; i++)
            {
                var newPoint = new Vector3(poly[i].X, poly[i].Y, 0);

                // p1 is the left endpoint and p2 the right, so the cross-product test below means
                // p lies below the edge whatever the edge's direction.
                if (newPoint.X > oldPoint.X)
                {
                    p1 = oldPoint;
                    p2 = newPoint;
                }
                else
                {
                    p1 = newPoint;
                    p2 = oldPoint;
                }

                // The half-open span test counts a vertex shared by two edges only once, and a
                // vertical edge never passes, since both its ends share one X.
                if ((newPoint.X < p.X) == (p.X <= oldPoint.X)
                    && (p.Y - p1.Y) * (p2.X - p1.X) < (p2.Y - p1.Y) * (p.X - p1.X))
                {
                    result = !result;
                }

                oldPoint = newPoint;
            }

            return result;
        }

        /// <summary>
        /// Gives 0 for a point inside; otherwise the least XY distance to an edge: edge 0-1 first,
        /// then the loop's middle edges, then the closing edge. It reads poly[1], so it needs at
        /// least two vertices.
        /// </summary>
        public static float DistanceFromPointToPolygon2D(Vector3 point, Vector3[] poly)
        {
            if (PointInPolygon(point, poly))
            {
                return 0f;
            }
            var shortest = 0f;
            shortest = DistancePointLineSegment2D(poly[0], poly[1], point);
            float distance;
            for (var i = 1; i < poly.Length - 1; i++)
            {
                distance = DistancePointLineSegment2D(poly[i], poly[i + 1], point);
                if (distance < shortest)
                {
                    shortest = distance;
                }
            }

            distance = DistancePointLineSegment2D(poly[poly.Length - 1], poly[0], point);
            return Math.Min(distance, shortest);
        }

        /// <summary>
        /// Intersects two segments in XY with endpoints included; t1 and t2 are fractions along
        /// each, and a zero denominator, parallel segments, gives false. Example: (0,0)-(2,2) and
        /// (0,2)-(2,0) give denominator -8, t1 = t2 = 0.5 and the point (1,1) with Z 0.
        /// </summary>
        public static bool FindLineIntersection2D(
            Vector3 start1,
            Vector3 end1,
            Vector3 start2,
            Vector3 end2,
            out Vector3 intersection)
        {
            // Set first so the out value is the zero vector on every false return.
            intersection = new Vector3();

            // Get the segments' parameters.
            var dx12 = end1.X - start1.X;
            var dy12 = end1.Y - start1.Y;
            var dx34 = end2.X - start2.X;
            var dy34 = end2.Y - start2.Y;

            // Solve for t1 and t2
            var denominator = (dx12 * dy34 - dy12 * dx34);

            if (denominator == 0)
            {
                return false;
            }

            var t1 = ((start1.Y - start2.Y) * dx34 - (start1.X - start2.X) * dy34) / denominator;
            var t2 = ((start1.Y - start2.Y) * dx12 - (start1.X - start2.X) * dy12) / denominator;

            if (t1 < 0 || t1 > 1 || t2 < 0 || t2 > 1)
            {
                return false;
            }

            // Find the point of intersection.
            intersection.X = start1.X + t1 * (end1.X - start1.X);
            intersection.Y = start1.Y + t1 * (end1.Y - start1.Y);

            return true;
        }

        /// <summary>
        /// Same segment test as FindLineIntersection2D without the point; collinear overlapping
        /// segments also give a zero denominator and so false.
        /// </summary>
        public static bool LinesIntersect2D(Vector3 start1, Vector3 end1, Vector3 start2, Vector3 end2)
        {
            // Get the segments' parameters.
            var dx12 = end1.X - start1.X;
            var dy12 = end1.Y - start1.Y;
            var dx34 = end2.X - start2.X;
            var dy34 = end2.Y - start2.Y;

            // Solve for t1 and t2
            var denominator = (dx12 * dy34 - dy12 * dx34);

            if (denominator == 0)
            {
                return false;
            }

            var t1 = ((start1.Y - start2.Y) * dx34 - (start1.X - start2.X) * dy34) / denominator;
            var t2 = ((start1.Y - start2.Y) * dx12 - (start1.X - start2.X) * dy12) / denominator;

            if (t1 < 0 || t1 > 1)
            {
                return false;
            }

            if (t2 < 0 || t2 > 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Casts a ray from origin along vector against triangle p0, p1, p2 and returns the hit
        /// point or null. uCoord and vCoord are barycentric coordinates that must stay inside the
        /// triangle; t counts multiples of vector, not world units unless vector has length 1. A
        /// det of either sign passes, so both faces are hit.
        /// </summary>
        internal static Vector3? TriangleIntersection3D(
            Vector3 p0,
            Vector3 p1,
            Vector3 p2,
            Vector3 vector,
            Vector3 origin,
            float maxDistance = -1f)
        {
            var epsilon = 0.00001f;

            var edge1 = p1 - p0;
            var edge2 = p2 - p0;

            var pvec = vector.Cross(edge2);

            var det = edge1.Dot(pvec);
            // A det near zero means the ray runs parallel to the triangle's plane.
            if (det > -epsilon && det < epsilon)
                // not intersecting
            {
                return null;
            }

            var invDet = 1 / det;

            var tvec = origin - p0;

            var uCoord = invDet * tvec.Dot(pvec);
            if (uCoord < 0 || uCoord > 1)
                // not intersecting
            {
                return null;
            }

            var qvec = tvec.Cross(edge1);

            var vCoord = invDet * vector.Dot(qvec);
            if (vCoord < 0 || uCoord + vCoord > 1)
                // not intersecting
            {
                return null;
            }

            var t = invDet * edge2.Dot(qvec);
            // A hit behind origin is rejected; t of exactly 0 is kept.
            if (t < 0)
            {
                return null;
            }

            // A maxDistance of 0 or less, like the default -1, sets no limit.
            if (maxDistance > 0 && t > maxDistance)
                // length is exceeded
            {
                return null;
            }

            // intersects
            return origin + vector * t;
        }

        /// <summary>
        /// Gives the unit normal of (a-b)×(b-c): a=(0,0,0), b=(1,0,0), c=(1,1,0), counterclockwise
        /// seen from +Z, gives (0,0,1). Collinear or coincident points make the cross product zero
        /// and fall back to (0,0,1).
        /// </summary>
        internal static Vector3 CalculateNormal(Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 d;
            d.X = a.X - b.X;
            d.Y = a.Y - b.Y;
            d.Z = a.Z - b.Z;

            Vector3 e;
            e.X = b.X - c.X;
            e.Y = b.Y - c.Y;
            e.Z = b.Z - c.Z;

            var cross = d.Cross(e);

            if (cross.Length() == 0)
            {
                return new Vector3(0, 0, 1);
            }
            return cross.Normalize();
        }

        /// <summary>
        /// Crosses the normal with the Z and Y axes and keeps the longer result, so a normal along
        /// either axis still gets a nonzero tangent: (0,0,1) gives (0,0,0) and (-1,0,0), so
        /// (-1,0,0). The result is not normalized.
        /// </summary>
        internal static Vector3 CalculateTangent(Vector3 normal)
        {
            var tangent1 = normal.Cross(new Vector3(0, 0, 1));
            var tangent2 = normal.Cross(new Vector3(0, 1, 0));

            if (tangent1.Length() > tangent2.Length())
            {
                return tangent1;
            }
            else
            {
                return tangent2;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// b1 and b2 are the minimum and maximum corners of an axis-aligned box and l1-l2 a
        /// segment. Segments with both ends past the same face plane are rejected, one whose l1
        /// lies strictly inside is accepted, and otherwise any of the six face planes must be
        /// crossed at a point within that face.
        /// </summary>
        public static bool CheckLineBox(Vector3 b1, Vector3 b2, Vector3 l1, Vector3 l2)
        {
            if (l2.X < b1.X && l1.X < b1.X)
            {
                return false;
            }

            if (l2.X > b2.X && l1.X > b2.X)
            {
                return false;
            }

            if (l2.Y < b1.Y && l1.Y < b1.Y)
            {
                return false;
            }

            if (l2.Y > b2.Y && l1.Y > b2.Y)
            {
                return false;
            }

            if (l2.Z < b1.Z && l1.Z < b1.Z)
            {
                return false;
            }

            if (l2.Z > b2.Z && l1.Z > b2.Z)
            {
                return false;
            }

            if (l1.X > b1.X && l1.X < b2.X && l1.Y > b1.Y && l1.Y < b2.Y && l1.Z > b1.Z && l1.Z < b2.Z)
            {
                return true;
            }
            // hit is passed by ref and overwritten by each plane test; InBox checks it on the two
            // axes other than the plane's, with 1, 2 and 3 naming the X, Y and Z faces.
            var hit = Vector3.Zero;
            if ((GetIntersection(l1.X - b1.X, l2.X - b1.X, l1, l2, ref hit) && InBox(hit, b1, b2, 1))
                || (GetIntersection(l1.Y - b1.Y, l2.Y - b1.Y, l1, l2, ref hit) && InBox(hit, b1, b2, 2))
                || (GetIntersection(l1.Z - b1.Z, l2.Z - b1.Z, l1, l2, ref hit) && InBox(hit, b1, b2, 3))
                || (GetIntersection(l1.X - b2.X, l2.X - b2.X, l1, l2, ref hit) && InBox(hit, b1, b2, 1))
                || (GetIntersection(l1.Y - b2.Y, l2.Y - b2.Y, l1, l2, ref hit) && InBox(hit, b1, b2, 2))
                || (GetIntersection(l1.Z - b2.Z, l2.Z - b2.Z, l1, l2, ref hit) && InBox(hit, b1, b2, 3)))
            {
                return true;
            }

            return false;
        }

        // Faster line segment intersection, from Graphics Gems III, p. 199-202.
        public static bool FasterLineSegmentIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4)
        {
            // db runs from p4 to p3 and dc from p3 to p1; t is the shared denominator and s and w
            // are the numerators of the two segment parameters, so s/t and w/t must each lie in
            // 0..1.
            var da = p2 - p1;
            var db = p3 - p4;
            var dc = p1 - p3;

            var s = db.Y * dc.X - db.X * dc.Y;
            var t = da.Y * db.X - da.X * db.Y;
            var w = da.X * dc.Y - da.Y * dc.X;
            var d = t;

            var status = true;

            // A zero t means parallel segments, reported as no intersection; d is a copy of t.
            if (t == 0 || d == 0)
            {
                status = false;
            }
            else
            {
                // The 0..1 ranges are checked without division by flipping comparisons on the sign
                // of the denominator: for a positive one the numerator must lie in 0..t, for a
                // negative one in t..0. Example: (0,0)-(2,2) against (0,2)-(2,0) gives t = -8, s =
                // -4, w = -4, both within -8..0, so true.
                if (t > 0)
                {
                    if (s < 0 || s > t)
                    {
                        status = false;
                    }
                }
                else if (s > 0 || s < t)
                {
                    status = false;
                }

                if (status && d > 0)
                {
                    if (w < 0 || w > d)
                    {
                        status = false;
                    }
                }
                else if (w > 0 || w < d)
                {
                    status = false;
                }
            }

            return status;
        }

        /// <summary>
        /// Same rejection and plane tests as CheckLineBox, but returns the squared distance from l1
        /// to the nearest face crossing, 0 when l1 is strictly inside, and float.MinValue, the most
        /// negative float, on a miss, so callers must treat a negative result as no hit.
        /// </summary>
        public static float LineBoxDistanceSq(Vector3 b1, Vector3 b2, Vector3 l1, Vector3 l2)
        {
            if (l2.X < b1.X && l1.X < b1.X)
            {
                return float.MinValue;
            }

            if (l2.X > b2.X && l1.X > b2.X)
            {
                return float.MinValue;
            }

            if (l2.Y < b1.Y && l1.Y < b1.Y)
            {
                return float.MinValue;
            }

            if (l2.Y > b2.Y && l1.Y > b2.Y)
            {
                return float.MinValue;
            }

            if (l2.Z < b1.Z && l1.Z < b1.Z)
            {
                return float.MinValue;
            }

            if (l2.Z > b2.Z && l1.Z > b2.Z)
            {
                return float.MinValue;
            }

            if (l1.X > b1.X && l1.X < b2.X && l1.Y > b1.Y && l1.Y < b2.Y && l1.Z > b1.Z && l1.Z < b2.Z)
            {
                return 0;
            }

            // Each face crossing that lands within its face adds its squared distance from l1; Min
            // then picks the nearest entry point.
            var distList = new List<float>();
            var hit = new Vector3();

            if (GetIntersection(l1.X - b1.X, l2.X - b1.X, l1, l2, ref hit) && InBox(hit, b1, b2, 1))
            {
                distList.Add((l1 - hit).LengthSqr());
            }

            if (GetIntersection(l1.Y - b1.Y, l2.Y - b1.Y, l1, l2, ref hit) && InBox(hit, b1, b2, 2))
            {
                distList.Add((l1 - hit).LengthSqr());
            }

            if (GetIntersection(l1.Z - b1.Z, l2.Z - b1.Z, l1, l2, ref hit) && InBox(hit, b1, b2, 3))
            {
                distList.Add((l1 - hit).LengthSqr());
            }

            if (GetIntersection(l1.X - b2.X, l2.X - b2.X, l1, l2, ref hit) && InBox(hit, b1, b2, 1))
            {
                distList.Add((l1 - hit).LengthSqr());
            }

            if (GetIntersection(l1.Y - b2.Y, l2.Y - b2.Y, l1, l2, ref hit) && InBox(hit, b1, b2, 2))
            {
                distList.Add((l1 - hit).LengthSqr());
            }

            if (GetIntersection(l1.Z - b2.Z, l2.Z - b2.Z, l1, l2, ref hit) && InBox(hit, b1, b2, 3))
            {
                distList.Add((l1 - hit).LengthSqr());
            }

            // No valid face hit means the segment misses the box.
            return distList.Count > 0 ? distList.Min() : float.MinValue;
        }

        /// <summary>
        /// fDst1 and fDst2 are the signed distances of p1 and p2 from one face plane along its
        /// axis; a product of zero or more means both lie on one side or one lies on the plane, so
        /// no crossing. Otherwise the hit is at fraction -fDst1/(fDst2-fDst1) from p1: distances -2
        /// and 6 give 0.25.
        /// </summary>
        private static bool GetIntersection(float fDst1, float fDst2, Vector3 p1, Vector3 p2, ref Vector3 hit)
        {
            if (fDst1 * fDst2 >= 0.0f)
            {
                return false;
            }

            if (fDst1 == fDst2)
            {
                return false;
            }

            hit = p1 + (p2 - p1) * (-fDst1 / (fDst2 - fDst1));
            return true;
        }

        /// <summary>
        /// The comparisons are strict, so a hit exactly on a box edge or corner is not counted; an
        /// axis outside 1..3 gives false.
        /// </summary>
        private static bool InBox(Vector3 hit, Vector3 b1, Vector3 b2, int axis)
        {
            if (axis == 1 && hit.Z > b1.Z && hit.Z < b2.Z && hit.Y > b1.Y && hit.Y < b2.Y)
            {
                return true;
            }

            if (axis == 2 && hit.Z > b1.Z && hit.Z < b2.Z && hit.X > b1.X && hit.X < b2.X)
            {
                return true;
            }

            if (axis == 3 && hit.X > b1.X && hit.X < b2.X && hit.Y > b1.Y && hit.Y < b2.Y)
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}
