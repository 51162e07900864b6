/*
 * Models a trail point whose path to the next point is a bi-arc. The bi-arc is two circular arcs,
 * one leaving this point along its angle and one arriving at the next point, joined at control
 * point c. BiArcControlCircle gives the circle through both points on which the joint is chosen.
 * CalculateJointControlPoint searches that circle for the joint with the shortest total length.
 * ManualControlPoint decides whether Recalculate searches, only snaps c onto the circle, or leaves
 * c alone, and GetSegmentTo turns the result into two segments.
 */
namespace BelroTo.Mod.Trail
{
    using System.Collections.Generic;
    using System.Linq;
    using global::BelroTo.Sdk.Internals;

    public class TrailPointBiArc : TrailPoint
    {
        public Vector2 c;
        public float MinRadius = 5f;

        /// <summary>
        /// Determines how the control point of this arc is calculated
        /// 0 means deriveded from angle, 1 means semi manual, and 2 means manual
        /// </summary>
        public int ManualControlPoint = 0; 
        public TrailPointBiArc()
        {
        }

        public TrailPointBiArc(Vector2 position, float angle, Vector2 controlPoint) : base(position)
        {
            this.a = angle;
            this.c = controlPoint;
        }

        /// <summary>
        /// Copies the angle from any point. c, MinRadius and ManualControlPoint are copied only
        /// from another bi-arc; otherwise they keep their defaults.
        /// </summary>
        public TrailPointBiArc(TrailPoint oldPoint) : base(oldPoint)
        {
            a = oldPoint.a;
            if (oldPoint is TrailPointBiArc)
            {
                this.c = ((TrailPointBiArc) oldPoint).c;
                this.MinRadius = ((TrailPointBiArc) oldPoint).MinRadius;
                this.ManualControlPoint = ((TrailPointBiArc) oldPoint).ManualControlPoint;
            }
        }

        public override TrailPoint Clone()
        {
            return new TrailPointBiArc(this);
        }

        public BiArcControlCircle ControlCircle(TrailPoint p2Data)
        {
            return new BiArcControlCircle(this.p, this.a, p2Data.p, p2Data.a);
        }

        /// <summary>
        /// Sets c as a side effect and returns the total length of the two arcs for it, so callers
        /// can compare settings by that value.
        /// </summary>
        public float CalculateJointControlPoint(TrailPoint p2, bool semiManual = false)
        {
            // Two candidate controls:
            //  * C1: the middle of the midpoints of the line segments. Useful for C-shaped curves that have "U"-turn.
            //  * C2: intersection of perpendiculars
            // We calculate some number of points on the circle between the two candidates and find the one that
            // minimizes the length of the arc, using the procedure proposed in the paper.
            // If a circle does not exist, we simply use C1.

            BiArcControlCircle circle = this.ControlCircle(p2);

            float minLength = float.MaxValue;
            int numPoints = 360; // how many points to examine on the circle
            Vector2 controlPoint = new Vector2();


            // Semi-manual mode keeps the current c but moves it onto the circle, with no search.
            if (semiManual)
            {
                controlPoint = circle.PointOnCircle(this.c);
                TrailSegmentBiArc arc1 = new TrailSegmentBiArc(this.p, Vector2.FromPolar(this.a, 1), controlPoint);
                TrailSegmentBiArc arc2 = new TrailSegmentBiArc(p2.p, Vector2.FromPolar(p2.a, -1), controlPoint);

                float length = arc1.Length() + arc2.Length();
                this.c = controlPoint;
                return length;
            }

            // This also catches a circle that could not be built, since its radius is 0. So, while
            // MinRadius is positive, the angle-based calls that throw in line mode are never
            // reached. c becomes the midpoint of the two points, and the large fixed return makes
            // this case lose any length comparison.
            if (circle.Radius < this.MinRadius)
            {
                controlPoint = p + (p2.p - this.p)*0.5f;
                this.c = controlPoint;
                return 999999;
            }
        
            // Tests 720 candidates: 360 spread evenly around the whole circle by angle, and 360
            // interpolated between the angles of the two endpoints.
            for (int i = 0; i < numPoints; i++)
            {
                for (int k = 0; k < 2; k++)
                {
                    if (k == 0)
                    {
                        // theta is the parametrization of the circle in polar coordinates
                        controlPoint = circle.PointFromAngle((float)((2*System.Math.PI)*i/numPoints));
                    }
                    else
                    {
                        float percentage = (float)i/numPoints;
                        controlPoint = circle.PointFromPercentage(percentage);
                    }


                    // now calculate the lengths of the two arcs joint at this control point
                    TrailSegmentBiArc arc1 = new TrailSegmentBiArc(this.p, Vector2.FromPolar(this.a), controlPoint);
                    TrailSegmentBiArc arc2 = new TrailSegmentBiArc(p2.p, Vector2.FromPolar(p2.a, -1), controlPoint);

                    // A candidate replaces the best only if it is shorter. After the first one is
                    // accepted, later ones must also give both arcs a radius above MinRadius. If
                    // nothing is accepted, c is unchanged and float.MaxValue is returned.
                    float length = arc1.Length() + arc2.Length();

                    // don't allow C=P2, also reject NaN (infinite arc length)
                    if (length != float.MaxValue && length < minLength)
                    {
                        // allow C=P1 only for the first case
                        if (minLength == float.MaxValue || (System.Math.Abs(arc1.radius) > this.MinRadius
                                                            && System.Math.Abs(arc2.radius) > this.MinRadius))
                        {
                            minLength = length;
                            this.c = controlPoint;
                        }
                    }
                }
            }

            return minLength;
        }

        /// <summary>
        /// Always yields two segments. An arc longer than three times the straight distance between
        /// the points is replaced by a straight segment to c; with points 10 apart, any arc over 30
        /// becomes a line.
        /// </summary>
        public override IEnumerable<TrailSegment> GetSegmentTo(TrailPoint p2)
        {
            TrailSegmentBiArc segment = new TrailSegmentBiArc(this.p, Vector2.FromPolar(this.a, 1), this.c);
            if (segment.Length() > (p2.p - this.p).Length()*3)
            {
                yield return new TrailSegment(this.p,this.c);
            }
            else
            {
                yield return segment;
            }

            segment = new TrailSegmentBiArc(p2.p, Vector2.FromPolar(p2.a, -1), this.c, true);
            if (segment.Length() > (p2.p - this.p).Length()*3)
            {
                yield return new TrailSegment(p2.p, this.c);
            }
            else
            {
                yield return segment;
            }
        }

        /// <summary>
        /// Mode 0 searches for c, mode 1 snaps the existing c onto the circle, and mode 2 keeps c
        /// as set.
        /// </summary>
        public override void Recalculate(TrailPoint trailPoint)
        {
            if (this.ManualControlPoint < 2)
            {
                this.CalculateJointControlPoint(trailPoint, this.ManualControlPoint == 1);
            }
        }

        /// <summary>
        /// c is exposed for editing only in modes 1 and 2.
        /// </summary>
        public override IEnumerable<Vector2> GetControlPoints()
        {
            if (this.ManualControlPoint != 0)
            {
                yield return this.c;
            }
        }

        public override void SetControlPoints(IEnumerable<Vector2> cp)
        {
            // Only the first point is used; an empty sequence leaves c unchanged.
            if (cp.Any())
            {
                this.c = cp.First();
            }
        }

        public override string ToString()
        {
            return "BiArc";
        }

        /// <summary>
        /// The center lies on the perpendicular bisector of p1 and p2 and on that of p1+tangent1
        /// and p2-tangent2. Radius is measured to p1, so the circle passes through both endpoints.
        /// </summary>
        public class BiArcControlCircle
        {
            private Vector2 _p1;

            private Vector2 _p2;

            private float _a1;

            private float _a2;

            public Vector2 _center;
            private float _radius;

            private bool overrideWithLine = false;

            public BiArcControlCircle(Vector2 p1, float a1, Vector2 p2, float a2)
            {
                CalculateControlCircle(p1,a1, p2,a2);
            }

            public float Radius
            {
                get
                {
                    return this._radius;
                }
            }

            private void CalculateControlCircle(Vector2 p1, float a1, Vector2 p2, float a2)
            {
                this._p1 = p1;
                this._p2 = p2;
                this._a1 = a1;
                this._a2 = a2;

                Vector2 tangent1 = Vector2.FromPolar(this._a1, 1);
                Vector2 tangent2 = Vector2.FromPolar(this._a2, -1);
                Vector2 d = p2 - p1;
                Vector2 d2 = (p2 + (-1 * tangent2)) - (p1 + tangent1);
                Vector2 m1 = (p1 + (d * 0.5f));
                Vector2 m2 = p1 + tangent1 + (d2 * 0.5f);
                Vector2? center = this.IntersectLines(m1, m1 + d.Rotate90CW(), m2, m2 + d2.Rotate90CW()  );

                // If the bisectors do not meet, overrideWithLine is set, the radius stays 0 and
                // the center takes a fixed value. Methods then use the straight line between the
                // endpoints or throw.
                float radius = 0f;
                if (center == null)
                {
                    center = new Vector2(-100,-100);
                    this.overrideWithLine = true;
                }
                else
                {
                    radius = (p1 - center.Value).Length();
                }

                this._center = center.Value;
                this._radius = radius;
            }

            // returns the angle for the point actually on the circle, e.g. center+control+radius, where center+control+point may be off
            public float AngleFromPoint(Vector2 point)
            {
                if (this.overrideWithLine)
                {
                    throw new System.NotImplementedException();
                }
                // Takes the direction from the point toward the center, turns it a quarter turn
                // counter-clockwise, and returns the angle of that.
                Vector2 n = this._center - point;
                n = n.Normalize();
                return MathHelper.GetAngle(n.Rotated90CCW());
            }


            public Vector2 PointFromPercentage(float percentage)
            {
                if (this.overrideWithLine)
                {
                    // In line mode, percentage 0 gives p2 and 1 gives p1.
                    return this._p1 + (this._p2 - this._p1)*(1 - percentage);
                }
                return this.PointFromAngle(this.AngleFromPercentage(percentage));
            }

            public float AngleFromPercentage(float percentage)
            {
                if (this.overrideWithLine)
                {
                    throw new System.NotImplementedException();
                }
                return MathHelper.RadianLerp(this.AngleFromPoint(this._p1), this.AngleFromPoint(this._p2), percentage);
            }

            /// <summary>
            /// Projects any point onto the circle along its angle, or onto the line between the
            /// endpoints in line mode.
            /// </summary>
            public Vector2 PointOnCircle(Vector2 point)
            {
                if (this.overrideWithLine)
                {
                    return GeomHelper.ClosestIntersectionLinePoint(_p1, _p2, point);
                }
                return this._center + Vector2.FromPolar(AngleFromPoint(point), this._radius);
            }

            public Vector2 PointFromAngle(float angle)
            {
                if (this.overrideWithLine)
                {
                    throw new System.NotImplementedException();
                }
                return this._center + Vector2.FromPolar(angle, this._radius);
            }

            /// <summary>
            /// Intersects the infinite lines through p1–p2 and p3–p4; ua is the position along the
            /// first line, 0 at p1 and 1 at p2. A denominator magnitude below 1E-9, as with
            /// near-parallel lines, or above 1E9 returns null.
            /// </summary>
            private Vector2? IntersectLines(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4)
            {
                float denom = (p4.Y - p3.Y)*(p2.X - p1.X) - (p4.X - p3.X)*(p2.Y - p1.Y);
                float numa = (p4.X - p3.X)*(p1.Y - p3.Y) - (p4.Y - p3.Y)*(p1.X - p3.X);
                float val = System.Math.Abs(denom);
                if (val > 1E9 || val < 1E-9)
                {
                    //lines too se are too small or too large
                    //e.g. when intersecting lines with points to hugh to differ
                    return null;
                }
                float ua = numa/denom;

                return p1 + (p2 - p1) * ua;
            }
        }

    }
}
