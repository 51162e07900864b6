/*
 * Builds a smooth planar path through a fixed chain of six points, each with a position and a
 * heading, by joining each neighbouring pair with two circular arcs that meet at a chosen joint
 * point. redraw_biarc_chain first picks each joint, trying candidates on the circle from
 * biarc_valid_control_circle and keeping the shortest pair of arcs. It then returns the arcs in
 * travel order, with the second arc of each pair marked inverted. ArcPath turns a start point, a
 * start tangent and an end point into a centre, a signed radius, start and end angles and a signed
 * span, and samples positions and tangents by fraction of arc length. SplitPath walks that arc
 * list at a fixed spacing and carries the leftover distance from one arc into the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    class BiArcChain
    {
        /// <summary>
        /// One chain node: p is its position, a its heading angle in radians, and c the joint of
        /// the biarc that leaves it, which redraw_biarc_chain sets for every node but the last.
        /// </summary>
        public struct BiArcPoint
        {
            public Vector2 p;

            public double a;

            public Vector2 c;

            /// <summary>
            /// Passes the angle before the radius to Vector2.FromPolar and narrows both to float.
            /// </summary>
            public static Vector2 fromPolar(double r, double a) => Vector2.FromPolar((float) a, (float) r);

            public static Vector2 rotateLeft(Vector2 a) => a.Rotate90CW();

            public static Vector2 rotateRight(Vector2 a) => a.Rotated90CCW();

            /// <summary>
            /// Intersects the infinite line through p1 and p2 with the one through p3 and p4 and
            /// returns the point at parameter ua along p1→p2, or null when the lines are nearly
            /// parallel or ua is not finite. Example: p1 (0,0), p2 (1,0), p3 (0.5,-1) and p4
            /// (0.5,1) give cross 2, ua 0.5 and the point (0.5,0).
            /// </summary>
            public static Vector2? intersectLines(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4)
            {
                // Reciprocal of the 2D cross product of the two line directions; parallel lines
                // give a zero divisor, which the guard below catches.
                var cross = (p4.Y - p3.Y) * (p2.X - p1.X) - (p4.X - p3.X) * (p2.Y - p1.Y);
                var denom = 1.0f / cross;
                var ua = denom * ((p4.X - p3.X) * (p1.Y - p3.Y) - (p4.Y - p3.Y) * (p1.X - p3.X));
                var ub = 1.0f / ((p4.Y - p3.Y) * (p4.X - p3.X) - (p4.X - p3.X) * (p4.Y - p3.Y));
                DebugMessage.List(p1,p2,p3,p4,denom,ua,ub);

                if (Math.Abs(cross) <1e-9 || float.IsNaN(ua) || float.IsInfinity(ua)) {
                    return null;
                }

                return new Vector2(p1.X + ua * (p2.X - p1.X),p1.Y + ua * (p2.Y - p1.Y));
            
            }
        }

        /// <summary>
        /// Holds N + 1 nodes; segment i runs from points[i] to points[i + 1].
        /// </summary>
        public BiArcPoint[] points;

        /// <summary>
        /// The constructor sizes points from N, and the loops read points[i + 1] for every i &lt;
        /// N, so N must stay one less than points.Length.
        /// </summary>
        public int N = 5;

        public BiArcChain()
        {           
            N = 5;
            this.points = new BiArcPoint[N + 1];
           
            // Spreads the nodes along a radius-150 arc around (225,225), turning each heading a
            // further 1.2π from the last; the zigzag c values are replaced by redraw_biarc_chain
            // for nodes 0 to N-1.
            for (int i = 0; i <= N; i++)
            {
                BiArcPoint.fromPolar(150, 3.7699111843077517*i/N);
                        this.points[i] = new BiArcPoint()
                        {
                            p = new Vector2(225, 225) + BiArcPoint.fromPolar(150, 3.7699111843077517*i/N),
                            a = (0.25 + 1.2 * i) * Math.PI, // the initial committed direction
                            c = new Vector2(75 + 150 * i, (i % 2 == 0) ? 50 : 150)
                        };
                        
                
            }
        }

        /// <summary>
        /// One circular arc that starts at p1 heading along t1 and ends at p2. Its radius is
        /// negative when p2 lies on the far side of n1, and Direction 1 makes sampling start at
        /// p2's angle and step back.
        /// </summary>
        public class ArcPath
        {
            public Vector2 p1, t1, p2;
            private Vector2 v, n1, midpoint;
            private double curvature;
            public double radius;
            public Vector2 origin;
            public bool sign_t;
            public bool sign_n;
            private Vector2 n2;
            private Vector2 t2;

            public ArcPath(Vector2 p1, Vector2 t1, Vector2 p2, bool inverted = false)
            {
                this.p1 = p1;
                this.t1 = t1;
                this.p2 = p2;

                v = p2 - p1;
                n1 = BiArcPoint.rotateLeft(t1); // n1 is the normal vector to tangent direction (on original direction)

                midpoint = this.p1 + v * 0.5f;
                // The circle tangent to t1 at p1 and passing through p2 has curvature
                // 2(v·n1)/|v|². Example: n1 (0,1), p1 (0,0) and p2 (1,1) give v·n1 = 1 and |v|² =
                // 2, so curvature 1, radius 1 and origin (0,1), which is one unit from both
                // points.
                curvature = 2 * v.Dot(n1) / v.LengthSqr();
                                
                radius = 1 / curvature;
                // Because radius keeps its sign, n1 * radius puts the centre on whichever side of
                // the tangent p2 lies.
                origin = this.p1 + n1 * (float) radius;
               

                sign_t = v.Dot(this.t1) > 0; // Whether the 'v' is in the same direction with t1 (ccw)
                sign_n = v.Dot(n1) > 0; // Whether the 'v' is in the same direction with n1 (bend side direction)

                n2 = (origin - this.p2).Normalize() *
                     (sign_n ? 1 : -1);
                t2 = BiArcPoint.rotateRight(n2);

                
                DebugMessage.Add("this p1:" + this.p1);
                DebugMessage.Add("this center:" + origin);

                // a1 and a2 must be set before SetDirection, which derives the span from them.
                a1 = this.toAngle(this.p1);

                DebugMessage.Add("this angle" + a1);

                a2 = this.toAngle(p2);

                // Logs whether fromAngle(toAngle(p1)) returns p1 to within 0.01.
                if ((p1 -fromAngle((float)a1)).Length() < 0.01f)
                {
                    DebugMessage.Add(p1 + " SUCCESS to angle" + a1 + " to point " + fromAngle((float)a1) + ", " + sign_t.ToString() + ", " + sign_n.ToString() + ", t1 "+t1+", "+p2); 
                }
                else
                {
                    DebugMessage.Add(p1 + " FALSE to angle" + a1 + " to point " + fromAngle((float)a1) + ", " + sign_t.ToString() + ", " + sign_n.ToString() + ", t1 "+t1+", "+p2);
                }

                SetDirection(inverted);
            }

            /// <summary>
            /// When sign_n is false the radius is negative, so fromAngle lands opposite its angle;
            /// measuring from p towards the centre adds π to match, which keeps
            /// fromAngle(toAngle(p)) equal to p.
            /// </summary>
            public double toAngle(Vector2 p)
            {
                if (sign_n)
                {
                    return Math.Atan2(p.Y - origin.Y, p.X - origin.X);
                }
                else
                {
                    return Math.Atan2(origin.Y - p.Y, origin.X - p.X);
                }
            }

            public Vector2 fromAngle(float angle) => origin + BiArcPoint.fromPolar(radius, angle);

            public int Direction;

            /// <summary>
            /// Chooses the angle the arc really sweeps, either |a2 − a1| or its complement. If p2
            /// lies ahead along t1 (sign_t), the arc is the short one, so a span above π is
            /// replaced; if p2 lies behind, it is the long one. Example: a1 = 0 and a2 = 1.5π with
            /// sign_t set give 0.5π. The span is negated when sign_n is set.
            /// </summary>
            private int SetDirection(bool inverted)
            {
                var aSpan = Math.Abs(this.a2 - this.a1);

                if ((this.sign_t && aSpan > Math.PI) || (!this.sign_t && aSpan <= Math.PI))
                {
                    aSpan = 2 * Math.PI - aSpan;
                }

                AngleSpan =(float)(aSpan);

                if (this.sign_n)
                {
                    AngleSpan *= -1;
                }
                
                // Direction only records the inverted flag, which Tangent and fromPercentage read.
                var index = inverted ? 1 : 0;
                Direction = index;
                return Direction;
            }

            public float AngleSpan { get; set; }

            public double a1;
            public double a2; // boring doubles, I know

            /// <summary>
            /// Unit vector a quarter turn from the radial direction at a fraction of the span;
            /// inverted arcs start at a2, step back and turn the other way.
            /// </summary>
            public Vector2 Tangent(float percentage)
            {
                var tangent = Direction > 0
                    ? BiArcPoint.rotateRight(BiArcPoint.fromPolar(1, this.a2 - this.AngleSpan * percentage))
                    : BiArcPoint.rotateLeft(
                        BiArcPoint.fromPolar(1,
                            this.a1 + this.AngleSpan * percentage));

                return tangent;
            }

            /// <summary>
            /// The fraction of swept angle equals the fraction of arc length because the radius is
            /// constant; percentage 0 is p1 for Direction 0 and p2 for Direction 1.
            /// </summary>
            public Vector2 fromPercentage(float percentage)
            {
                // of arc length
                return Direction > 0
                    ? origin + BiArcPoint.fromPolar(radius, this.a2 - this.AngleSpan * percentage)
                    : origin + BiArcPoint.fromPolar(radius,
                        this.a1 + this.AngleSpan * percentage);
            }

            /// <summary>
            /// Uses the same span choice as SetDirection, times |radius|. Example: radius 1, a1 =
            /// −π/2, a2 = 0 and sign_t set give a span of π/2 and a length of about 1.571.
            /// </summary>
            public double length()
            {
                var aSpan = Math.Abs(this.a2 - this.a1);
                
                if ((this.sign_t && aSpan > Math.PI) || (!this.sign_t && aSpan <= Math.PI))
                {
                    aSpan = 2 * Math.PI - aSpan;
                }

                return Math.Abs(aSpan * radius);
            }

            /// <summary>
            /// A moveto to p1, then an SVG arc with equal radii and no rotation, where sign_t false
            /// sets the large-arc flag and sign_n false sets the sweep flag; redraw_biarc_chain
            /// depends on two leading items and on the sweep flag and end point filling the last
            /// two slots.
            /// </summary>
            public object[] toSvgPath()
            {
                // Will hopefully reproduce SVG path notation
                return new object[]
                {
                    'M', p1,
                    'A', radius, radius, 0, sign_t ? 0 : 1, sign_n ? 0 : 1, p2
                };
            }
        }

        /// <summary>
        /// Intersects the perpendicular bisector of p1–p2 with that of the point 100 ahead of p1
        /// along t1 and the point 100 behind p2 along t2. The centre found is equidistant from both
        /// pairs and is returned with its distance to p1; redraw_biarc_chain takes its candidate
        /// joints on this circle.
        /// </summary>
        public Tuple<Vector2, double> biarc_valid_control_circle(Vector2 p1, Vector2 t1, Vector2 p2, Vector2 t2)
        {
            // In order to make valid curve from p1 to p2, the angque of the vector p2-c must be
            // in the opposite of `t2`.

            var v = p2 - p1;
            var move_t1 = p1 + t1 * 100;
            var move_t2 = p2 + t2 * -100;

            var centroid = p1 + v * 0.5f; // like a midpoint
            // Equals the midpoint of move_t1 and move_t2.
            var centro = p1 + t1 * 100 + (move_t2 - move_t1) * 0.5f; // like a second midpoint

            var intersection = BiArcPoint.intersectLines(centroid, centroid + BiArcPoint.rotateLeft(v), 
                        centro, centro + BiArcPoint.rotateLeft(move_t2-move_t1));
            double radiusOfCircle = 0;

            // lines are not parallel; a center_control_point exists so, return that point and description
            if (intersection != null)
            {
                var tangentIntersection = intersection.Value;

                radiusOfCircle = (p1 - tangentIntersection).Length();

                return new Tuple<Vector2, double>(tangentIntersection, radiusOfCircle);
            }

            // lines are parallel; a unique center_control_point does not exist so,
            // return an empty point ref.
            return new Tuple<Vector2, double>(new Vector2(-100, -100), 0);

        }

        /// <summary>
        /// Returns one ground-aligned transform for every splitLength of arc length along the
        /// chain, with each sample lifted to terrain height, pointed along its arc tangent and then
        /// turned to its ground alignment's forward.
        /// </summary>
        public List<Transform> SplitPath(float splitLength)
        {
            var arcs = redraw_biarc_chain();

            var remainderToSplit = 0f;
            List<Transform> newPath = new List<Transform>();
            foreach (var item in arcs)
            {
                var itemLength = (float) item.length();
                var percentualIncrease = 1f / itemLength;


                float i = remainderToSplit;
                Transform p0 = Transform.Identity;
                while (i < itemLength)
                {
                    float percentage = i * percentualIncrease;
                    if (percentage > 1 || percentage < 0)
                    {
                        throw new Exception("wat");
                    }

                    var p = new Vector3(item.fromPercentage(percentage).XY, 0f);
                    p.Z = TerrainHelper.GetGroundHeight(World.Scene, p);
                    var tan = item.Tangent(percentage);
                    var t = Transform.CreateLookTo(p, new Vector3(tan * 5, 0f));
                    t = t.LookTo(TransformHelper.GetTransformGroundAlignment(t, splitLength, splitLength).Forward);


                    newPath.Add(t);
                    i += splitLength;
                }

                // Steps back to the last sample taken, so the remainder is the distance still owed
                // on the next arc. Example: splitLength 0.8, length 2.0 and offset 0 sample 0, 0.8
                // and 1.6, then leave 0.4 for the next arc. An arc shorter than the owed offset
                // takes no sample and shrinks the offset by its length.
                i -= splitLength;

                remainderToSplit = splitLength - (itemLength - i);
                if (remainderToSplit < 0)
                    throw new Exception("carryover " + remainderToSplit + ", " + splitLength + ", " + itemLength + ", ");
            }

            return newPath;
        }



        /// <summary>
        /// Picks points[i].c for every segment, then builds two arcs per segment: one from
        /// points[i] along its heading, and one from points[i + 1] along the reversed heading, with
        /// both ending at the joint.
        /// </summary>
        public List<ArcPath> redraw_biarc_chain()
        {
            double minRadius = 20; //the smallest allowed radius for each arc

            for (int i = 0; i < N; i++)
            {
                // Calculate the control point (obscure) location of each arc section (between this and previous point) 
                Tuple<Vector2, double> t1 = biarc_valid_control_circle(points[i].p, BiArcPoint.fromPolar(1, points[i].a),
                    points[i + 1].p,
                    BiArcPoint.fromPolar(-1, points[i + 1].a));

                double minLength = double.MaxValue;
                // Candidates sit at equal steps of 2π/37 round the control circle.
                int numOfCPs = 37;
                for (var t2 = 0; t2 < numOfCPs; t2++)
                {
                    double theta = Math.PI * 2 * t2 / numOfCPs;

                    var t3 = t1.Item1 + BiArcPoint.fromPolar(t1.Item2, theta);

                    ArcPath arc1 = new ArcPath(points[i].p, BiArcPoint.fromPolar(1, points[i].a), t3);
                    ArcPath arc2 = new ArcPath(points[i + 1].p, BiArcPoint.fromPolar(-1, points[i + 1].a), t3);
                    double length = arc1.length() + arc2.length(); // Calculating the total length of the arcs

                    // The first finite total is accepted whatever its radii; after that, a
                    // candidate replaces it only if it is shorter and both radius magnitudes
                    // exceed minRadius. A NaN total fails the comparison.
                    if (length != double.MaxValue && length < minLength)
                        if (minLength == double.MaxValue ||
                            (Math.Abs(arc1.radius) > minRadius && Math.Abs(arc2.radius) > minRadius))
                        {
                            minLength = length;
                            points[i].c = t3;
                        }
                }
            }

            BiArcChain self = this;
            // Assembles an SVG-style command list for the chain that only feeds the debug output
            // below.
            List<object> lastPathSegment = new List<object>();


            for (int i = 0; i < N; i++)
            {
                var arc1 = new ArcPath(self.points[i].p, BiArcPoint.fromPolar(1, self.points[i].a), self.points[i].c);
                var arc2 = new ArcPath(self.points[i + 1].p, BiArcPoint.fromPolar(-1, self.points[i + 1].a),
                    self.points[i].c);

                // just putting them together in the same list
                List<object> newPathSegment = arc1.toSvgPath().ToList();
                // Drops arc2's moveto and start point so that its arc command continues the list.
                newPathSegment.AddRange(arc2.toSvgPath().ToList().Skip(2));
                

                DebugMessage.Add(newPathSegment[newPathSegment.Count - 2].GetType());
                // arc2 runs from points[i + 1] to the joint, so traversing it the other way flips
                // its sweep flag and ends it at points[i + 1].p.
                newPathSegment[newPathSegment.Count - 2] = 1 - (int) newPathSegment[newPathSegment.Count - 2]; // invert the sweep direction
                newPathSegment[newPathSegment.Count - 1] = points[i + 1].p;
               

                if (lastPathSegment.Count > 0)
                {
                    // Later segments drop their moveto because the list already ends at their
                    // start.
                    newPathSegment = newPathSegment.Skip(2).ToList();
                }

                lastPathSegment.AddRange(newPathSegment);


                Helper.DebugString(lastPathSegment, ", ");
                
                string pointsText = "";
                foreach (var pathPoint in lastPathSegment)
                {
                    pointsText += pathPoint.ToString().Replace("(", "").Replace(")", "") + " ";   
                }
                DebugMessage.Add("'"+ pointsText + "' count "+lastPathSegment.Count);
            }


            // Returns 2N arcs in travel order; the inverted arc2 makes fromPercentage start at the
            // joint.
            List<ArcPath> createdPath = new List<ArcPath>();
            for (int i = 0; i < N; i++)
            {
                var arc1 = new ArcPath(points[i].p, BiArcPoint.fromPolar(1, points[i].a), points[i].c);
                createdPath.Add(arc1);
                var arc2 = new ArcPath(points[i + 1].p, BiArcPoint.fromPolar(-1, points[i + 1].a), points[i].c, true);
                createdPath.Add(arc2);
            }


            return createdPath;
        }
    }
}
