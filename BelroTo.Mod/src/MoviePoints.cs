/*
 * Trail point types for movie paths that add a look direction and a MoviePointData payload to the
 * base trail point and bi-arc point. Both expose the look direction as one extra control point 5
 * units from the point, so an editor that drags control points also sets where the point faces.
 * Their copy constructors accept either movie type and carry over Data and lookDirection, which
 * lets a point switch between the plain and bi-arc kinds. Recalculate fills in a look direction of
 * 0 from the trail angle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using BelroTo.Mod.Trail;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    /// <summary>
    /// Movie point built on a plain TrailPoint.
    /// </summary>
    public class MoviePoint : TrailPoint
    {
        public float lookDirection;
        public MoviePointData Data = new MoviePointData();
        public MoviePoint()
            : base()
        {

        }

        public MoviePoint(Vector2 position)
            : base(position)
        {
        }

        /// <summary>
        /// Any TrailPoint can be given; Data and lookDirection are copied only from the two movie
        /// types, and other points keep the defaults.
        /// </summary>
        public MoviePoint(TrailPoint point)
            : base(point)
        {
            if (point is MoviePointBiArc)
                Data = new MoviePointData(((MoviePointBiArc) point).Data);
            if (point is MoviePoint)
                Data = new MoviePointData(((MoviePoint) point).Data);
            if (point is MoviePointBiArc)
                lookDirection = ((MoviePointBiArc) point).lookDirection;
            if (point is MoviePoint)
                lookDirection = ((MoviePoint) point).lookDirection;
        }
        /// <summary>
        /// The base control points come first and the look handle is always last, which
        /// SetControlPoints relies on.
        /// </summary>
        public override IEnumerable<Vector2> GetControlPoints()
        {
            foreach (var o in base.GetControlPoints())
                yield return o;
            yield return TrailPoint.CalculatePositionFromAngle(p, lookDirection, 5);
        }

        /// <summary>
        /// The first N points go to the base, where N is its own control point count; the last one
        /// is turned back into an angle.
        /// </summary>
        public override void SetControlPoints(IEnumerable<Vector2> cp)
        {
            base.SetControlPoints(cp.Take(base.GetControlPoints().Count()));
            lookDirection = CalculateAngleFromPos(cp.Last().XY);
        }

        public override void Recalculate(TrailPoint trailPoint)
        {
            base.Recalculate(trailPoint);
            // Exactly 0 counts as unset, so a point deliberately facing angle 0 is given the trail
            // angle instead.
            if (lookDirection == 0)
                lookDirection = this.a;
        }
        public override TrailPoint Clone()
        {
            // Goes through the copy constructor, so Data is rebuilt with new MoviePointData rather
            // than shared.
            return new MoviePoint(this);
        }
    }

    /// <summary>
    /// Bi-arc counterpart of MoviePoint with the same extra fields and control point handling.
    /// </summary>
    public class MoviePointBiArc : TrailPointBiArc
    {
        public float lookDirection;
        public MoviePointData Data = new MoviePointData();
        public MoviePointBiArc()
            : base()
        {

        }
        public MoviePointBiArc(Vector2 position, float angle, Vector2 controlPoint)
            : base(position, angle, controlPoint)
        {
        }

        public MoviePointBiArc(Vector2 position)
            : base(new TrailPoint(position))
        {
        }

        /// <summary>
        /// A point at the transform's position and height, facing where the transform faces.
        /// </summary>
        public MoviePointBiArc(Transform transform)
            : base(new TrailPoint(transform.Translation.XY)
            {
                a = GeomHelper.Get2DAngleFromX(transform.Forward.XY),
                HeightOverride = transform.Translation.Z
            })
        {
        }
        /// <summary>
        /// The look handle follows the base bi-arc control points, the same way as in MoviePoint.
        /// </summary>
        public override IEnumerable<Vector2> GetControlPoints()
        {
            foreach (var o in base.GetControlPoints())
                yield return o;
            yield return TrailPoint.CalculatePositionFromAngle(p, lookDirection, 5);
        }

        public override void SetControlPoints(IEnumerable<Vector2> cp)
        {
            // The base count is read here so that the extra look handle is never passed to the
            // bi-arc.
            base.SetControlPoints(cp.Take(base.GetControlPoints().Count()));
            lookDirection = CalculateAngleFromPos(cp.Last().XY);
        }

        public override void Recalculate(TrailPoint trailPoint)
        {
            base.Recalculate(trailPoint);
            // As in MoviePoint, a look direction of 0 takes the recalculated trail angle.
            if (lookDirection == 0)
                lookDirection = this.a;
        }

        /// <summary>
        /// Converts from either movie type, copying its Data and lookDirection; other trail points
        /// keep the defaults.
        /// </summary>
        public MoviePointBiArc(TrailPoint point)
            : base(point)
        {
            if (point is MoviePointBiArc)
                Data = new MoviePointData(((MoviePointBiArc) point).Data);
            if (point is MoviePoint)
                Data = new MoviePointData(((MoviePoint) point).Data);
            if (point is MoviePointBiArc)
                lookDirection = ((MoviePointBiArc) point).lookDirection;
            if (point is MoviePoint)
                lookDirection = ((MoviePoint) point).lookDirection;
        }
        public override TrailPoint Clone()
        {
            return new MoviePointBiArc(this);
        }
    }
}
