/*
 * Bot order payload holding an ordered list of waypoint ids.
 */
using System.Collections.Generic;

namespace BelroTo.Common
{
    public class MoveToPointOrderDto : AbstractOrderDto
    {
        public override EpicAiOrderType Type => EpicAiOrderType.MoveToPoint;
        public List<int> Waypoints { get; set; }
    }
}
