/*
 * Turns a trail of 2D points into a list of evenly spaced 3D transforms that follow the terrain.
 * Trail3D.SplitIntoTransforms gets the segments and their end points from the base class's
 * CalculateLineSegments. It walks each segment in steps of TrailSegmentDistance, carrying leftover
 * distance into the next segment. Each sample is dropped onto the ground, turned to face along the
 * segment, and then given height overrides, forced roll and a vertical offset. TrailPoint holds
 * per-point position, angle and overrides, and builds the segment to the next point. TrailSegment
 * and TrailSegmentBiArc map a 0..1 percentage along a segment to a position and a tangent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Trail
{
    /// <summary>
    /// 3D variant of Trail2D.
    /// </summary>
    public class Trail3D : Trail2D
    {
        /// <summary>
        /// Distance between samples along the trail. Values below 0.11 are replaced by 100 in
        /// SplitIntoTransforms.
        /// </summary>
        public float TrailSegmentDistance = 10;
        /// <summary>
        /// When set, each sample after the first is pulled back so that a climb or drop between
        /// samples counts toward the spacing.
        /// </summary>
        public bool TrailSegmentAccountForZDistance = true;
        /// <summary>
        /// Largest roll, in degrees, allowed when RotateNormal tilts a sample to the ground's
        /// sideways slope. It is converted to radians before use.
        /// </summary>
        public float MaxSidewaysRotation;
        public float VerticalOffset;
        /// <summary>
        /// When set, each sample except the first is aimed by the sample after it, instead of by
        /// the segment tangent at its own position.
        /// </summary>
        public bool LeadingTransformRotate;

        /// <summary>
        /// Adds ground pitch and clamped sideways roll to sample orientations.
        /// </summary>
        public bool RotateNormal;

        /// <summary>
        /// Set by editors after a setting changed; TrailTool.Update rebuilds the trail and clears it.
        /// </summary>
        public bool NeedsUpdate;

        public Trail3D() : base("UNNAMED")
        {
        }

        public Trail3D(string name) : base(name)
        {
        }

        public override string ToString() => Name;

        /// <summary>
        /// pointReference pairs each segment with the running iteration count after that segment.
        /// This equals the number of transforms produced up to that segment's end, unless the
        /// iteration guard stopped a segment.
        /// </summary>
        public List<Transform> SplitIntoTransforms(out List<KeyValuePair<TrailSegment, int>> pointReference)
        {
            pointReference = new List<KeyValuePair<TrailSegment, int>>();
            float split = TrailSegmentDistance;
            if (TrailSegmentDistance < 0.11f)
            {
                // Guards against zero, negative or tiny spacings, which would produce a huge
                // number of samples.
                split = 100f;
            }
            float maxSidewaysRotation = Mathf.Radians(MaxSidewaysRotation);
            float carryover = 0;
            var transforms = new List<Transform>();
            bool first = true;
            var lastPos = Vector3.Zero;
            int iterations = 0;

            // linePoints is indexed in parallel with lines, so entry lineI starts segment lineI
            // and entry lineI+1 ends it. A null entry marks a join that has no point of its own,
            // such as the inner join between two sub-segments of one point.
            var lines = CalculateLineSegments(out var linePoints);
            for (int lineI = 0; lineI < lines.Count; lineI++)
            {
                var line = lines[lineI];

                float length = (float) line.Length();
                float startZ = 0, endZ = 0;
                float startF = 0, endF = 0;
                bool hasHeight = false;
                bool sigm = false;

                var startPos = linePoints[lineI];
                var endPos = linePoints[lineI + 1];
                // Start and end heights and forced rolls come from the nearest real points. At a
                // null join the value is interpolated by length across the two neighbouring
                // segments.
                if (startPos != null && endPos != null)
                {
                    startZ = startPos.HasHeight ? startPos.HeightOverride : startPos.GetGroundTransform().Translation.Z;
                    endZ = endPos.HasHeight ? endPos.HeightOverride : endPos.GetGroundTransform().Translation.Z;
                    hasHeight = startPos.HasHeight || endPos.HasHeight;
                    sigm = startPos.HeightOverrideSigmoid;
                    startF = startPos.ForceRotation;
                    endF = endPos.ForceRotation;
                }
                else if (startPos != null && endPos == null)
                {
                    startZ = startPos.HasHeight ? startPos.HeightOverride : startPos.GetGroundTransform().Translation.Z;
                    endZ = linePoints[lineI + 2].HasHeight ? linePoints[lineI + 2].HeightOverride : linePoints[lineI + 2].GetGroundTransform().Translation.Z;
                    // Height at the join is the share of the combined length covered by this
                    // segment. Example: length 10, next length 30, startZ 0, far Z 40 gives endZ =
                    // 40*(10/40) = 10.
                    endZ = ((endZ - startZ) * (length / (length + lines[lineI + 1].Length()))) + startZ;
                    hasHeight = startPos.HasHeight || linePoints[lineI + 2].HasHeight;
                    sigm = startPos.HeightOverrideSigmoid;

                    startF = startPos.ForceRotation;
                    endF = ((linePoints[lineI + 2].ForceRotation - startF) * (length / (length + lines[lineI + 1].Length()))) + startF;
                }
                else if (startPos == null && endPos != null)
                {
                    startZ = linePoints[lineI - 1].HasHeight ? linePoints[lineI - 1].HeightOverride : linePoints[lineI - 1].GetGroundTransform().Translation.Z;
                    endZ = endPos.HasHeight ? endPos.HeightOverride : linePoints[lineI + 1].GetGroundTransform().Translation.Z;
                    // Mirror of the case above, seen from the end. Example: previous length 30,
                    // this length 10, far-back Z 0, endZ 40 gives startZ = 40*(1-10/40) = 30.
                    startZ = ((endZ - startZ) * (1 - (length / (length + lines[lineI - 1].Length())))) + startZ;
                    hasHeight = linePoints[lineI - 1].HasHeight || endPos.HasHeight;
                    sigm = linePoints[lineI - 1].HeightOverrideSigmoid;

                    startF = linePoints[lineI - 1].ForceRotation;
                    endF = endPos.ForceRotation;
                    startF = ((endF - startF) * (1 - (length / (length + lines[lineI - 1].Length())))) + startF;
                }
                else
                {
                    // Two consecutive null entries are not handled.
                    throw new Exception("Should not be possible");
                }

                // res turns a distance along the segment into a 0..1 percentage.
                float res = 1f / length;

                // Sampling starts at the distance left over from the previous segment, so the
                // spacing stays even across joins.
                float i = carryover;
                while (i < length)
                {
                    iterations++;
                    // After 10000 samples, each further loop pass warns and ends the current
                    // segment. The running count keeps growing, and past 12000 the method throws.
                    if (iterations > 10000)
                    {
                        if (iterations > 12000)
                        {
                            throw new Exception("more than " + iterations + " iterations, splitlength " + split);
                        }

                        DebugMessage.Add(
                            "more than " + iterations + " iterations, splitlength " + split + "/n", GuiColor.Orange);
                        Game.Message(
                            "more than " + iterations + " iterations, splitlength " + split + "/n" +
                            System.Environment.StackTrace, GuiColor.Orange.Value);
                        i = length;
                        break;
                    }

                    float percentage = i * res;
                    if (percentage > 1 || percentage < 0)
                    {
                        // The percentage must stay within 0..1, because the Z adjustment below can
                        // move i.
                        throw new Exception("wat");
                    }

                    Vector3 pos = new Vector3(line.fromPercentage(percentage).XY, 0);
                    pos.Z = TerrainHelper.GetGroundHeight(World.Scene, pos, true);
                    Transform trans;

                    // newSplit is split minus the 3D hypotenuse, so it is zero or negative and
                    // moves the sample backwards. Example: split 10, rise 7.5 gives sqrt(156.25) =
                    // 12.5 and newSplit = -2.5.
                    if (TrailSegmentAccountForZDistance && !first)
                    {
                        float newSplit = split - Mathf.Sqrt((split * split) + Mathf.Pow((pos - lastPos).Z, 2));

                        float newResMod = newSplit * res;
                        // A pullback greater than half a step means the slope is steep enough to
                        // risk samples going backwards. The adjustment is dropped and an error is
                        // logged instead.
                        if (newSplit < -(split / 2))
                        {
                            newSplit = 0;
                            newResMod = 0;
                            DebugMessage.Add("ERROR - might be too steep, possibly going backwards", GuiColor.Red);
                        }
                        else if ((percentage + newResMod <= 1 && percentage + newResMod >= 0) == false)
                        {
                            if (newResMod > 0)
                            {
                                newResMod = (percentage + newResMod) - 1;
                            }
                            else
                            {
                                // A pullback that would pass the segment start is cut so the
                                // sample lands exactly at percentage 0.
                                newResMod = -percentage;
                            }

                            newSplit = newResMod / res;
                        }

                        percentage += newResMod;
                        pos = new Vector3(line.fromPercentage(percentage).XY, 0);
                        pos.Z = TerrainHelper.GetGroundHeight(World.Scene, pos, true);
                        // Shifting i keeps later samples spaced from the moved point rather than
                        // from the unadjusted one.
                        i += newSplit;
                    }

                    lastPos = pos;
                    trans = new Transform(pos);

                    if (!LeadingTransformRotate || first)
                    {
                        var tangents = line.Tangent(percentage).XY;
                        // The look-at target sits at the sample's own height, so the facing is
                        // level before any pitch is applied.
                        var lookat = new Vector3(tangents + trans.Translation.XY, trans.Translation.Z);
                        trans = trans.LookAt(lookat);
                        if (RotateNormal)
                        {
                            // Pitch, then roll, are measured over half a step of ground. Roll is
                            // clamped to the MaxSidewaysRotation range in radians.
                            float pitch = TransformHelper.GetGroundAngleVertical(trans, split / 2);
                            trans = trans.RotateRight(pitch);

                            float angle = TransformHelper.GetGroundAngleHorizontal(trans, split / 2);
                            trans = trans.RotateForward(Mathf.Clamp(angle, -maxSidewaysRotation, maxSidewaysRotation));
                        }
                    }
                    else
                    {
                        // In leading mode the previous transform is re-aimed at this sample and
                        // written back. The newest transform is aimed only once the next sample
                        // exists, so the final one never gets re-aimed here.
                        Transform lastTransARef = transforms.Last();
                        // Without RotateNormal the target keeps the previous transform's height,
                        // so the aim stays level.
                        lastTransARef = lastTransARef.LookAt(RotateNormal ? pos : new Vector3(pos.XY, lastTransARef.Translation.Z));
                        if (RotateNormal)
                        {
                            float angle = TransformHelper.GetGroundAngleHorizontal(lastTransARef, split / 2);
                            lastTransARef = lastTransARef.RotateForward(Mathf.Clamp(angle, -maxSidewaysRotation, maxSidewaysRotation));
                        }

                        if (startF != 0 || endF != 0)
                        {
                            // Forced roll is blended linearly in degrees from startF to endF by
                            // this sample's percentage, then converted to radians.
                            lastTransARef = lastTransARef.RotateForward(Mathf.Radians((endF * percentage) + (startF * (1 - percentage))));
                        }
                        transforms[transforms.Count - 1] = TransformHelper.CleanPosition(lastTransARef);
                    }

                    if (!LeadingTransformRotate)
                    {
                        if (startF != 0 || endF != 0)
                        {
                            trans = trans.RotateForward(Mathf.Radians((endF * percentage) + (startF * (1 - percentage))));
                        }
                    }
                    if (hasHeight)
                    {
                        // The override replaces the ground Z after rotation, so the orientation
                        // still reflects the terrain. The sigmoid option reshapes the blend
                        // through MathHelper.SigmoidPercentage with factor 3.
                        float sz = sigm ? MathHelper.SigmoidPercentage(percentage, 3) : percentage;
                        trans = trans.ReplaceTranslation(new Vector3(trans.Translation.XY, ((endZ - startZ) * sz) + startZ));
                    }

                    if (VerticalOffset != 0)
                    {
                        trans = trans.TranslateZ(VerticalOffset);
                    }

                    transforms.Add(TransformHelper.CleanPosition(trans));
                    i += split;
                    first = false;
                }

                // Undoes the final step past the end. Example: length 25, split 10, samples at 0,
                // 10 and 20 leave i at 20, so carryover = 10 - 5 = 5 and the next segment starts 5
                // in.
                i -= split;
                carryover = split - (length - i);
                pointReference.Add(new KeyValuePair<TrailSegment, int>(line, iterations));

                if (carryover < 0)
                {
                    // Carryover cannot go below zero through normal stepping, so a negative value
                    // throws with the values involved.
                    throw new Exception("carryover " + carryover + ", " + split + ", " + length + ", ");
                }
            }

            return transforms;
        }

        public List<Transform> SplitIntoTransforms()
        {
            return SplitIntoTransforms(out _);
        }

        public void Remove(TrailPoint point)
        {
            // Whether the point was found is discarded.
            _ = Points.Remove(point);
        }

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        public virtual void Finalise()
        {
        }

        public virtual void Disable()
        {
        }

        /// <summary>
        /// Copies the settings and deep-clones each point, but not NeedsUpdate. The virtual
        /// TrailPoint.Clone keeps each point's subclass type.
        /// </summary>
        public override Trail2D Clone(string newName)
        {
            var trail = new Trail3D(newName)
            {
                TrailSegmentDistance = this.TrailSegmentDistance,
                TrailSegmentAccountForZDistance = this.TrailSegmentAccountForZDistance,
                MaxSidewaysRotation = this.MaxSidewaysRotation,
                VerticalOffset = this.VerticalOffset,
                LeadingTransformRotate = this.LeadingTransformRotate,
                RotateNormal = this.RotateNormal,
                Loop = this.Loop,
                Points = new List<TrailPoint>()
            };
            foreach (var oldPoint in Points)
            {
                var point = oldPoint.Clone();
                trail.Points.Add(point);
            }

            return trail;
        }
    }

    /// <summary>
    /// A trail control point: p is its 2D position and a is its angle in radians from the X axis.
    /// </summary>
    public class TrailPoint
    {
        public Vector2 p;
        public float a;
        public float ForceRotation;
        public bool HeightOverrideSigmoid;

        /// <summary>
        /// Single.MinValue is the marker for "no height override", and HasHeight tests for it.
        /// </summary>
        public float HeightOverride = Single.MinValue;

        public TrailPoint()
        {

        }

        public TrailPoint(Vector2 point)
        {
            this.p = point;
        }

        /// <summary>
        /// Position, angle, height override, ForceRotation and HeightOverrideSigmoid are
        /// copied.
        /// </summary>
        public TrailPoint(TrailPoint oldPoint) : this(oldPoint.p)
        {
            this.a = oldPoint.a;
            this.HeightOverride = oldPoint.HeightOverride;
            this.ForceRotation = oldPoint.ForceRotation;
            this.HeightOverrideSigmoid = oldPoint.HeightOverrideSigmoid;
        }

        /// <summary>
        /// Turning it on starts the override at the current ground height; turning it off clears it.
        /// Setting the value it already has changes nothing (as when a saved trail is read back).
        /// </summary>
        public bool HasHeight
        {
            get => HeightOverride != Single.MinValue;
            set
            {
                if (value != HasHeight)
                {
                    // Reading the ground height here means GetGroundTransform must work at the
                    // moment HasHeight is switched on.
                    HeightOverride = value ? GetGroundTransform().Translation.Z : Single.MinValue;
                }
            }
        }

        /// <summary>
        /// The base point yields one straight segment to the next point. Overrides may yield
        /// several segments.
        /// </summary>
        public virtual IEnumerable<TrailSegment> GetSegmentTo(TrailPoint trailPoint)
        {
            yield return new TrailSegment(p, trailPoint.p);
        }

        public virtual void Recalculate(TrailPoint trailPoint)
        {
            // Points the angle straight at the next point.
            a = CalculateAngleFromPos(trailPoint.p);
        }

        public virtual IEnumerable<Vector2> GetControlPoints()
        {
            yield break;
        }

        public virtual void SetControlPoints(IEnumerable<Vector2> cp)
        {
        }

        public virtual Transform GetGroundTransform()
        {
            // The ground-aligned transform is turned by a minus 90 degrees.
            return TransformHelper.GetAlignedToGround(new Transform(p.XYY), true).RotateUp(a + Mathf.Radians(-90f));
        }

        public override string ToString() => "Line";

        public virtual TrailPoint Clone() => new TrailPoint(this);

        /// <summary>
        /// Angle from the X axis of the vector from this point to pos.
        /// </summary>
        public float CalculateAngleFromPos(Vector2 pos) =>
            GeomHelper.Get2DAngleFromX(pos.XY - p.XY);

        public static Vector2 CalculatePositionFromAngle(Vector2 pos, float a, float radius = 1f) => pos + Vector2.FromPolar(a, radius);
    }

    /// <summary>
    /// Straight segment. Percentages map linearly from p1 to p2, and the tangent is the same
    /// everywhere.
    /// </summary>
    public class TrailSegment
    {
        public Vector2 p1;
        public Vector2 p2;

        public TrailSegment(Vector2 p1, Vector2 p2)
        {
            this.p1 = p1;
            this.p2 = p2;
        }

        public virtual Vector2 Tangent(float percentage) => (p2 - p1).Normalize();

        public virtual Vector2 fromPercentage(float percentage) => p1 + ((p2 - p1) * percentage);

        public virtual float Length() => (p2 - p1).Length();
    }

    /// <summary>
    /// A circular arc that starts at p1 with tangent t1 and passes through p2. Positions and
    /// tangents are taken by angle around origin.
    /// </summary>
    public class TrailSegmentBiArc : TrailSegment
    {
        public Vector2 t1;
        private Vector2 v;
        private Vector2 n1;
        private Vector2 midpoint;
        private float curvature;
        public double radius;
        public Vector2 origin;
        public bool sign_t;
        public bool sign_n;
        private Vector2 n2;
        private Vector2 t2;
        public double a1;
        public double a2;

        public int Direction;

        public TrailSegmentBiArc(Vector2 p1, Vector2 t1, Vector2 p2, bool inverted = false) : base(p1, p2)
        {
            // p1 and p2 are anchor points on the curve
            // T1 and T2 are the respective tangent vectors
            if ((p1 - p2).LengthSqr() < 0.0001f)
            {
                // Points this close would make the curvature divide by almost zero, so the end is
                // nudged. The nudged value replaces the p2 the base constructor stored.
                p2 = p1 + new Vector2(0.5f, 0.5f);
            }
            this.p1 = p1;
            this.t1 = t1;
            this.p2 = p2;
            this.v = p2 - p1;

            // compute rotated normal vector; the sign of N1  decides whether the arc turns CW or CCW
            this.n1 = t1.Rotate90CW();

            // the two principal points are p1 and p2. the third point is the midpoint between p1 and p2
            this.midpoint = this.p1 + (this.v * .5f);

            // get curvature
            this.curvature = 2f * this.v.Dot(this.n1) / this.v.LengthSqr();

            // compute radius from curvature
            this.radius = 1f / curvature;

            // get origin of circle
            this.origin = this.p1 + (this.n1 * (float)this.radius);

            // set sign flags to simplify the following steps
            this.sign_t = this.v.Dot(this.t1) > 0;
            // radius is signed: when p2 lies on the negative side of n1 it is negative, and origin
            // ends up on that side.
            this.sign_n = this.v.Dot(this.n1) > 0;

            // get normal vector N2, which points to the shared point
            this.n2 = ((this.origin - this.p2).Normalize()) * (this.sign_n ? 1 : -1);

            // compute as second tangent vector
            this.t2 = this.n2.Rotated90CCW();

            // compute angles. this could be done faster only using vector math, but ATAN2 is sufficiently fast enough
            this.a1 = this.toAngle(this.p1);
            // toAngle flips the vector when sign_n is false, to match the negative radius. That
            // way origin + FromPolar(angle, radius) returns the same point.
            this.a2 = this.toAngle(this.p2);

            // The constructor only ever sets Direction to 1 or -1. Because the field is public,
            // the straight-line fallbacks for other values need it to be changed elsewhere.
            SetDirection(inverted);
        }

        public double toAngle(Vector2 p)
        {
            return this.sign_n ? Math.Atan2(p.Y - this.origin.Y, p.X - this.origin.X) : Math.Atan2(this.origin.Y - p.Y, this.origin.X - p.X);
        }

        /// <summary>
        /// Calculate the position on the circle at the given angle.<br />
        /// 
        /// Circles follow the unit circle, i. e. a direction to the right is 0°, straight up is 90°
        /// </summary>
        /// <param name="angle">Angle to translate to position around origin.</param>
        /// <returns>Position at given angle, translated from the origin of the path.</returns>
        public Vector2 fromAngle(float angle)
        {
            return this.origin + Vector2.FromPolar(angle, (float)this.radius);
        }

        private int SetDirection(bool inverted)
        {
            // The arc takes the short way round when p2 lies ahead of t1, and the long way when p2
            // lies behind it. Example: a1 0.2, a2 6.0, with p2 ahead, gives 2π - 5.8 ≈ 0.48.
            double angle = Math.Abs(this.a2 - this.a1);
            if (this.sign_t == (angle > Math.PI))
            {
                angle = ((Math.PI * 2) - angle);
            }

            this.AngleSpan = (float)angle;

            if (this.sign_n)
            {
                this.AngleSpan = -this.AngleSpan;
            }

            // Inverted arcs are traversed from p2 back to p1. The others run from p1 to p2.
            return this.Direction = inverted ? 1 : -1;
        }

        public float AngleSpan
        {
            get;
            set;
        }

        public override Vector2 Tangent(float percentage)
        {
            if (this.Direction > 0)
            {
                // The tangent rotation matches the traversal direction used by fromPercentage, so
                // samples face along the walk.
                return Vector2.FromPolar((float)this.a2 - (this.AngleSpan * percentage)).Rotated90CCW();
            }
            else
            {
                return Vector2.FromPolar((float)this.a1 + (this.AngleSpan * percentage)).Rotate90CW();
            }
        }

        /// <summary>
        /// Given a percentage, get a position on the bi arc. All lengthwise calculations on this curve are done using percentages,
        /// and this method allows to get the actual position on a curve on a certain percentage.
        /// </summary>
        /// <param name="percentage">Percentage along the curve with values of 0 to 1 required.</param>
        /// <returns>Position along the curve for the given percentage.</returns>
        public override Vector2 fromPercentage(float percentage)
        {
            if (this.Direction == 1)
            {
                return this.origin + Vector2.FromPolar((float)this.a2 - (this.AngleSpan * percentage), (float)this.radius);
            }
            else if (this.Direction == -1)
            {
                return this.origin + Vector2.FromPolar((float)this.a1 + (this.AngleSpan * percentage), (float)this.radius);
            }

            return p1 + ((p2 - p1) * percentage);
        }

        public override float Length()
        {
            if (this.Direction == 0)
            {
                return (p2 - p1).Length();
            }

            // Repeats the span choice from SetDirection. Abs is needed because both the span and
            // the radius can be negative.
            double angle = Math.Abs(this.a2 - this.a1);
            if (this.sign_t == (angle > Math.PI))
            {
                angle = ((Math.PI * 2) - angle);
            }

            return (float)Math.Abs(angle * this.radius);
        }
    }
}
