/*
 * A slimmer event record than BattleSchedulerEventDto, with id, UTC start and end, data center,
 * server type and whether the querying player is approved.
 */
using System;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class BattleSchedulerImminentEventDto
    {
        public Int64 Id { get; set; }
        public DateTime WhenUtc { get; set; }
        public DateTime EndUtc { get; set; }
        public String DataCenterName { get; set; }
        public ServerType ServerType { get; set; }
        public Boolean QueryingPlayerApproved { get; set; }
    }
}
