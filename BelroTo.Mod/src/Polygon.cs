using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Sdk.Internals;
using Vector3 = BelroTo.Sdk.Internals.Vector3;

namespace BelroTo.Mod
{
    /// <summary>
    ///     Represents a polygon in world coordinates.
    /// </summary>
    public class Polygon
    {
        /// <summary>
        ///     World-position of the polygon.
        /// </summary>
        public Transform Position = new Transform(new Vector3());

        private float[] _minMax;

        private List<Vector3> _vertices = new List<Vector3>();

        /// <summary>
        ///     Creates an empty polygon.
        /// </summary>
        public Polygon()
        {
        }

        /// <summary>
        ///     Creates a polygon from a bounding volume shape and model offset.
        /// </summary>
        /// <param name="modelOffset">Model offset of the entity.</param>
        /// <param name="boundingVolume">Models bounding volume.</param>
        public Polygon(Transform modelOffset, BoundingVolume boundingVolume)
        {
            // The four box corners are placed at Z 0. Each one re-sorts around the translation, so
            // only the angular order about that point decides the final vertex order.
            AddClockwise(
                modelOffset.ParentPos(new Vector3(boundingVolume.Min.X, boundingVolume.Min.Y,
                    0)), modelOffset.Translation);
            AddClockwise(
                modelOffset.ParentPos(new Vector3(boundingVolume.Min.X, boundingVolume.Max.Y,
                    0)), modelOffset.Translation);
            AddClockwise(
                modelOffset.ParentPos(new Vector3(boundingVolume.Max.X, boundingVolume.Max.Y,
                    0)), modelOffset.Translation);
            AddClockwise(
                modelOffset.ParentPos(new Vector3(boundingVolume.Max.X, boundingVolume.Min.Y,
                    0)), modelOffset.Translation);
        }

        /// <summary>
        ///     Initializes a polygon with a list of Vector2, which are interpreted as Vector3 where Z == 0.
        /// </summary>
        /// <param name="vector2"> A list of 2D Vectors which form the polygon. </param>
        public Polygon(Vector2[] vector2)
        {
            Vertices = new List<Vector3>(vector2.Select(x => x.XYY));
        }

        /// <summary>
        ///     Initializes a polygon with a list of 3D Vectors which form the polygon.
        /// </summary>
        /// <param name="vector3">A list of 3D Vectors which form the polygon.</param>
        public Polygon(Vector3[] vector3)
        {
            Vertices = new List<Vector3>(vector3);
        }

        /// <summary>
        ///     Gets the polygon surface area. The value can also be negative, which indicates whether the polygon is structured
        ///     clockwise or anticlockwise.
        /// </summary>
        public float Area
        {
            get
            {
                float area = 0;
                for (var i = 0;
                    i < _vertices.Count;
                    i++)
                {
                    // The last vertex pairs with the first to close the polygon.
                    var secondPoint = i + 1;
                    if (secondPoint == _vertices.Count)
                        secondPoint = 0;
                    // Shoelace term for the edge i -> secondPoint. For the unit square
                    // (0,0),(1,0),(1,1),(0,1) the sums total 2, giving an area of 1. Reversing the
                    // order gives -1. With no vertices the result is 0.
                    area +=
                        _vertices[i].X * _vertices[secondPoint].Y -
                        _vertices[i].Y * _vertices[secondPoint].X;
                }

                return area / 2;
            }
        }

        /// <summary>
        ///     Gets or sets the vertices in local coordinates.
        /// </summary>
        public List<Vector3> Vertices
        {
            get { return _vertices; }
            set { _vertices = value; _minMax = null; }
        }

        /// <summary>
        ///     Gets the vertices in world coordinates.
        /// </summary>
        public List<Vector3> GlobalVertices
        {
            get { return _vertices.Select(x => Position.ParentPos(x)).ToList(); }
        }

        /// <summary>
        ///     Gets the vertices in local coordinates.
        /// </summary>
        public List<Vector3> LocalVertices
        {
            get { return _vertices.Select(x => Position.LocalPos(x)).ToList(); }
        }

        /// <summary>
        ///     Add a new vertex. Ensure that the new vertex still forms a simple polygon.
        /// </summary>
        /// <param name="vertex">Local-coordinates of the new vertex.</param>
        public void Add(Vector3 vertex)
        {
            _vertices.Add(vertex);
            // The cached box may no longer contain the new vertex, so it is dropped and rebuilt on
            // the next point test.
            _minMax = null;
        }

        /// <summary>
        ///     Adds a new vertex and sorts the polygon vertices clockwise in local space. This ensures defined that the
        ///     encapsulating edges form a simple polygon. O(n log n) operation.
        /// </summary>
        /// <param name="vertex">Local-coordinates of the new vertex.</param>
        /// <param name="centerPoint">Local coordinates of the polygon center.</param>
        public void AddClockwise(Vector3 vertex, Vector3 centerPoint)
        {
            _vertices.Add(vertex);
            // The cached box is dropped for the same reason as in Add.
            _minMax = null;
            SortClockwise(centerPoint);
        }

        /// <summary>
        ///     Sorts the polygon vertices clockwise in local space, w.r.t the parameter point. O(n log n) operation.
        /// </summary>
        /// <param name="center">Center of the polygon.</param>
        public void SortClockwise(Vector3 center)
        {
            // Atan2 returns -π..π, so vertices end up in ascending angle about the center,
            // starting from the negative X direction. The result is a simple polygon only if every
            // vertex is visible from the center. The list is replaced, not reordered in place.
            _vertices = _vertices.OrderBy(m => Math.Atan2(m.Y - center.Y, m.X - center.X)).ToList();
        }

        /// <summary>
        ///     Tests whether the polygon is convex in O(n).
        /// </summary>
        /// <returns>True, if the polygon is convex.</returns>
        public bool IsConvex()
        {
            // With fewer than three vertices there is no turn, so the polygon counts as convex.
            if (_vertices.Count < 3)
                return true;

            // Appending the first two vertices lets i+1 and i+2 wrap without a modulo.
            var extended = new List<Vector3>(_vertices) { _vertices[0], _vertices[1] };

            var pos = 0;
            var neg = 0;

            for (var i = 0; i < _vertices.Count; i++)
            {
                var dx1 = extended[i + 1].X - extended[i].X;
                var dy1 = extended[i + 1].Y - extended[i].Y;
                var dx2 = extended[i + 2].X - extended[i + 1].X;
                var dy2 = extended[i + 2].Y - extended[i + 1].Y;
                // The sign of the Z cross product gives the turn direction at extended[i+1].
                // Collinear runs give zero and count toward neither side, so straight stretches
                // don't break convexity.
                var zcrossproduct = dx1 * dy2 - dy1 * dx2;
                if (zcrossproduct > 0.0)
                    pos++;
                else if (zcrossproduct < 0.0)
                    neg++;
            }

            // Convex means all turns go the same way.
            return neg == 0 || pos == 0;
        }

        /// <summary>
        ///     Point test in polygon. Works for simple polygons inside their MinMax box.
        /// </summary>
        /// <param name="p">Global point value</param>
        /// <returns>True, if the point is inside this polygon.</returns>
        public bool IsPointInPolygon(Vector3 p)
        {
            p = Position.LocalPos(p);
            return IsPointInsidePolygon(p.X, p.Y);
        }

        /// <summary>
        ///     Point test in polygon. Works for simple polygons inside their MinMax box.
        /// </summary>
        /// <param name="x">Local X coordinate.</param>
        /// <param name="y">Local Y coordinate.</param>
        /// <returns>Whether the point is inside the polygon.</returns>
        public bool IsPointInsidePolygon(float x, float y)
        {
            // The bounding box is built lazily and reused. CreateMinMax reads index 0, so it needs
            // at least one vertex.
            if (_minMax == null)
                CreateMinMax();

            // Points outside the box are rejected before the edge loop.
            if (x < _minMax[0] || x > _minMax[2] || y < _minMax[1] || y > _minMax[3])
                return false;
            var inside = false;
            // Even-odd ray cast toward +X. j trails i, so every edge, including the closing edge
            // from the last vertex to the first, is visited exactly once.
            for (int i = 0, j = _vertices.Count - 1;
                i < _vertices.Count;
                j = i++)
                if ((_vertices[i].Y > y) != (_vertices[j].Y > y) &&
                    x < (_vertices[j].X - _vertices[i].X) * (y - _vertices[i].Y) /
                    (_vertices[j].Y - _vertices[i].Y) + _vertices[i].X)
                    inside = !inside;

            return inside;
        }

        private void CreateMinMax()
        {
            var xMin = _vertices[0].X;
            var xMax = _vertices[0].X;
            var yMin = _vertices[0].Y;
            var yMax = _vertices[0].Y;
            for (var i = 1;
                i < _vertices.Count;
                i++)
            {
                var v = _vertices[i];
                xMin = Math.Min(v.X, xMin);
                xMax = Math.Max(v.X, xMax);
                yMin = Math.Min(v.Y, yMin);
                yMax = Math.Max(v.Y, yMax);
            }

            // The order is xMin, yMin, xMax, yMax. The test above indexes it that way.
            _minMax = new float[] { xMin, yMin, xMax, yMax };
        }

        /// <summary>
        ///     Check whether the tile is covered with this polygon.
        /// </summary>
        /// <param name="tile">Tile to check.</param>
        /// <returns>Whether some part of the tile is within the polygon.</returns>
        internal bool IsTileAffected(AbstractGridTile tile)
        {
            var tileMin = tile.MinCorner;
            var tileMax = tile.MaxCorner;
            // These are the two remaining tile corners, at the tile center's height, for walking
            // the tile's edges.
            var tileCornerLU = new Vector3(tileMin.X, tileMax.Y, tile.TileCenter.Z);
            var tileCornerRD = new Vector3(tileMax.X, tileMin.Y, tile.TileCenter.Z);
            // Coverage has three cases: a polygon vertex lies in the tile, a tile corner lies in
            // the polygon, or a tile edge crosses a polygon edge. The third case catches overlaps
            // where neither shape holds a corner of the other.
            foreach (var vertex in GlobalVertices)
                if (vertex.X >= tileMin.X && vertex.Y >= tileMin.Y && vertex.X <= tileMax.X && vertex.Y <= tileMax.Y)
                    return true;
            foreach (var corner in tile.Corners)
                if (IsPointInPolygon(corner))
                    return true;
            return GeomHelper.LineIntersectsPolygon(tileMin, tileCornerLU, GlobalVertices) ||
                   GeomHelper.LineIntersectsPolygon(tileCornerLU, tileMax, GlobalVertices) ||
                   GeomHelper.LineIntersectsPolygon(tileMax, tileCornerRD, GlobalVertices) ||
                   GeomHelper.LineIntersectsPolygon(tileCornerRD, tileMin, GlobalVertices);
        }

        /// <summary>
        ///     SAT overlap test for two convex polygons.
        /// </summary>
        /// <param name="b">Other polygon.</param>
        public bool Intersects(Polygon b)
        {
            var a = this;
            // For each edge in A and B
            foreach (var x in new[] { a, b })
                for (var i = 0;
                    i < x._vertices.Count;
                    i++)
                {
                    // The modulo closes the last edge back to vertex 0.
                    var j = (i + 1) % x._vertices.Count;

                    var p1 = x._vertices[i];
                    var p2 = x._vertices[j];

                    // This is the edge's perpendicular. It is not normalized, which is fine
                    // because the two projections share the same axis and are only compared.
                    var n = new Point(p2.Y - p1.Y, p1.X - p2.X);

                    // These values are nullable. If a polygon has no vertices they stay null, any
                    // comparison with them is false, and no axis separates the shapes.
                    double? minA = null, maxA = null;
                    foreach (var p in a._vertices)
                    {
                        var projected = n.X * p.X + n.Y * p.Y;
                        if (minA == null || projected < minA)
                            minA = projected;

                        if (maxA == null || projected > maxA)
                            maxA = projected;
                    }

                    double? minB = null, maxB = null;
                    foreach (var p in b._vertices)
                    {
                        var projected = n.X * p.X + n.Y * p.Y;
                        if (minB == null || projected < minB)
                            minB = projected;

                        if (maxB == null || projected > maxB)
                            maxB = projected;
                    }

                    // A gap on any axis separates the shapes. Because the comparison is strict,
                    // touching projections count as overlapping.
                    if (maxA < minB || maxB < minA)
                        return false;
                }

            return true;
        }

        /// <summary>
        ///     Check whether the polygon intersects with the defined lines.
        /// </summary>
        /// <param name="start">Start.</param>
        /// <param name="end">End.</param>
        /// <returns>Whether the polygon is crossed by the defined line.</returns>
        internal bool Intersects(Vector2 start, Vector2 end)
        {
            return GeomHelper.LineIntersectsPolygon(start.XYY, end.XYY, _vertices);
        }

        /// <summary>
        ///     Force convexity by creating the convex hull with Jarvis March (Gift Wrapping algorithm O(nh)).
        /// </summary>
        public bool TurnConvex()
        {
            // The hull is built in 2D, so every vertex comes back with Z set from its Y via XYY.
            // This method always returns true.
            _vertices = MakeConvexHull(_vertices.Select(x => x.XY).ToList()).Select(x => x.XYY).ToList();
            return true;
        }

        #region CONVEX_HULL

        /// <summary>
        ///     Finds the extreme corner points of the point set along the diagonals.
        /// </summary>
        /// <param name="points">The points.</param>
        private Vector2[] GetMinMaxCorners(List<Vector2> points,
            ref Vector2 ul, ref Vector2 ur,
            ref Vector2 ll, ref Vector2 lr)
        {
            ul = points[0];
            ur = ul;
            ll = ul;
            lr = ul;

            foreach (var pt in points)
            {
                // Each corner keeps the point that is extreme along one diagonal: ul minimizes
                // x+y, ur maximizes x-y, ll maximizes y-x, lr maximizes x+y.
                if (-pt.X - pt.Y > -ul.X - ul.Y) ul = pt;
                if (pt.X - pt.Y > ur.X - ur.Y) ur = pt;
                if (-pt.X + pt.Y > -ll.X + ll.Y) ll = pt;
                if (pt.X + pt.Y > lr.X + lr.Y) lr = pt;
            }

            return new[] { ul, ur, lr, ll };
        }

        private Vector4 GetMinMaxBox(List<Vector2> points)
        {
            var ul = new Vector2(0.0f, 0.0f);
            var ur = new Vector2(0.0f, 0.0f);
            var ll = new Vector2(0.0f, 0.0f);
            var lr = new Vector2(0.0f, 0.0f);

            GetMinMaxCorners(points, ref ul, ref ur, ref ll, ref lr);
            float minX, maxX, minY, maxY;

            minY = ul.Y;
            if (minY < ur.Y)
                minY = ur.Y;

            maxX = ur.X;
            if (maxX > lr.X)
                maxX = lr.X;

            maxY = lr.Y;

            minX = ll.X;
            if (minX < ul.X)
                minX = ul.X;

            if (maxY > ll.Y)
                maxY = ll.Y;

            return new Vector4(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>
        ///     Reduces the number of points that need to be compared when looking for a convex hull by culling the set of all
        ///     points to only those points that are outside the minimum and maximum x and y values.
        /// </summary>
        /// <param name="points">The points.</param>
        private List<Vector2> HullCull(List<Vector2> points)
        {
            var box = GetMinMaxBox(points);
            var result = new List<Vector2>();

            foreach (var v in points)
            {
                if (v.X <= box.X ||
                    v.X >= box.X + box.Z ||
                    v.Y <= box.Y + box.W ||
                    v.Y >= box.Y)
                    result.Add(v);
            }

            return result;
        }

        /// <summary>
        ///     Creates a convex hull from the points.
        /// </summary>
        /// <param name="points">The points.</param>
        public List<Vector2> MakeConvexHull(List<Vector2> points)
        {
            points = HullCull(points);
            // This throws if no points survive culling.
            var start = points[0];

            // find the point with the minimum Y value, the leftmost one on ties
            foreach (var pt in points)
                if (pt.Y < start.Y || pt.Y == start.Y && pt.X < start.X)
                    start = pt;

            var h = new List<Vector2>();
            h.Add(start);
            // The start is removed, so it can only be reached again through the closing check.
            points.Remove(start);

            var previousAngle = 0.0f;

            do
            {
                var pt1 = h[h.Count - 1];
                var pt2 = points[0];
                // The starting value 3600 is never beaten by a coincident point, since the test
                // below is strict. Such points are therefore never picked as the next hull point.
                var angle = 3600.0f;

                // find the relative angle from the last hull point to each remaining point.
                // Locate the angle closest to the result of the last angle calculation that was generated.
                foreach (var t in points)
                {
                    var candidateAngle = AngleValue(pt1.X, pt1.Y, t.X, t.Y);

                    // if this angle is larger than the last angle, but smaller than any other found, store it
                    if (candidateAngle >= previousAngle && candidateAngle < angle)
                    {
                        angle = candidateAngle;
                        pt2 = t;
                    }
                }

                // when this angle makes a complete circle and returns to the original point, stop
                var finalAngle = AngleValue(pt1.X, pt1.Y, h[0].X, h[0].Y);

                if (finalAngle >= previousAngle && angle >= finalAngle)
                    break;

                // store the point that the new line is drawn to from the point with
                //  the largest relative angle, and erase that point from being checked
                h.Add(pt2);
                points.Remove(pt2);
                previousAngle = angle;
                // while there are points left
            } while (points.Count != 0);

            return h;
        }

        /// <summary>
        ///     Computes a pseudo-angle value in degrees of the direction from the first to the second point.
        /// </summary>
        /// <param name="x1">The x1.</param>
        /// <param name="y1">The y1.</param>
        /// <param name="x2">The x2.</param>
        /// <param name="y2">The y2.</param>
        private static float AngleValue(float x1, float y1, float x2, float y2)
        {
            var deltaX = x2 - x1;
            var absDeltaX = Math.Abs(deltaX);
            var deltaY = y2 - y1;
            var absDeltaY = Math.Abs(deltaY);

            // This is a pseudo-angle: dy/(|dx|+|dy|) rises with the true angle without any trig.
            // (1,1) gives 0.5, so 45. (-1,0) gives 2-0, so 180. (0,-1) gives 4-1, so 270. Results
            // stay in 0..360. A coincident point gives 40*90 = 3600.
            var retVal = absDeltaX + absDeltaY == 0 ? 40.0f : deltaY / (absDeltaX + absDeltaY);

            if (deltaX < 0.0)
                retVal = 2.0f - retVal;
            else if (deltaY < 0.0)
                retVal = 4.0f + retVal;

            return retVal *= 90;
        }

        #endregion

        /// <summary>
        ///     Tests for intersection operation which is complementary to the requirement defined above. Intersection is
        ///     tested pairwise on non-overlapping potentially crossing edges.
        /// </summary>
        public bool SelfIntersectTest(List<Vector3> vertices)
        {
            for (var l = 0; l < vertices.Count; l++)
            {
                // Two vertices with equal X and Y are reported as self-intersection before any
                // edge test.
                if (l < vertices.Count - 1)
                    for (var k = l + 1; k < vertices.Count; k++)
                        if (vertices[l].X == vertices[k].X && vertices[l].Y == vertices[k].Y)
                            return true;
                // The edge runs from l to the next vertex, with the modulo wrapping to vertex 0.
                var nextVertexIndex = (l + 1) % vertices.Count;
                // Edge pt to pt.
                var lE = vertices[nextVertexIndex].XY - vertices[l].XY;

                // Local normal
                var nE = new Vector2(lE.Y, -lE.X);

                // Last vertex
                var vertexBeforeIndex = (l - 1 + vertices.Count) % vertices.Count;

                var firstExcluded = (nextVertexIndex + 1) % vertices.Count;
                vertexBeforeIndex += firstExcluded < vertexBeforeIndex ? 0 : vertices.Count;
                var lastExcluded = vertexBeforeIndex;

                // Find first point LHS, must not be adjacents
                // a - b . c = a.c - b.c = c.a - c.b

                var pVer = vertices[firstExcluded];
                var pVec = pVer.XY - vertices[l].XY;

                // This records which side of edge l the first non-adjacent vertex lies on. A later
                // change of side means the path between them crossed the edge's line.
                var bLeft = pVec.Dot(nE) >= 0;
                var tP = vertices[firstExcluded].XY;

                for (var m = firstExcluded + 1;
                    m <= lastExcluded;
                    m++)
                {
                    var j = m % vertices.Count;
                    pVer = vertices[j];
                    pVec = pVer.XY - vertices[l].XY;

                    var isLeft = pVec.Dot(nE) >= 0;

                    // If changed side
                    if (bLeft != isLeft)
                    {
                        // Compute next relative to (pVer, p)
                        var lN = pVer.XY - tP;
                        var nN = new Vector2(lN.Y, -lN.X);

                        // Check whether the last point l, is also on different side
                        var ind = vertices[l].XY - tP;
                        var last = ind.Dot(nN) >= 0;

                        // Check
                        var curr = vertices[nextVertexIndex].XY - tP;
                        // The path crossed the line of edge l. If l and its successor also lie on
                        // opposite sides of the segment from tP to pVer, the two segments cross.
                        if (last != curr.Dot(nN) >= 0)
                            return true;
                    }

                    // Update
                    pVec = vertices[j].XY - vertices[l].XY;
                    // The side is re-taken from the current vertex, so the next step compares
                    // consecutive vertices.
                    bLeft = pVec.Dot(nE) > 0;
                    tP = vertices[j].XY;
                }
            }

            return false;
        }

        /// <summary>
        ///     Tests whether the polygon is simple, i.e., whether the edges don't cross.
        /// </summary>
        /// <returns>Whether it is a simple polygon.</returns>
        public bool IsSimple()
        {
            // A polygon is simple when no edge crosses another.
            return !SelfIntersectTest(_vertices);
        }
    }
}
