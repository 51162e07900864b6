/*
 * A border vertex built on a biarc trail point. It stores a position and takes its tangent angle
 * and control point from its two neighbours.
 */
using BelroTo.Mod.Trail;
using BelroTo.Sdk.Internals;
using System;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Settlement.AreaBorder
{
    public class BorderPoint : TrailPointBiArc
    {
        public BorderPoint(Vector2 position)
        {
            p = position;
        }

        public override void Recalculate(TrailPoint trailPoint)
        {
            throw new Exception();
        }

        public void Recalculate(BorderPoint prevPoint, BorderPoint nextPoint)
        {
            // The tangent is the angle of the prev-minus-next chord turned 90° counter-clockwise,
            // so it depends on the neighbours and not on p.
            a = MathHelper.GetAngle((prevPoint.p - nextPoint.p).Rotated90CCW());
            var ret = ControlCircle(nextPoint);
            // c is the point at 0.5 along the control circle built toward the next point.
            c = ret.PointFromPercentage(0.5f);
        }

        public override string ToString()
        {
            return p.ToString();
        }
    }
}
