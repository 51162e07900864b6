/*
 * Bot order payload listing items and resources to move between a character and the container at a
 * waypoint.
 */
using System.Collections.Generic;

namespace BelroTo.Common
{
    public class ContainerInteractionOrderDto : AbstractOrderDto
    {
        public override EpicAiOrderType Type => EpicAiOrderType.ContainerInteraction;
        public List<EpicItemDto> Items { get; set; }
        public List<EpicResourceDto> Resources { get; set; }
        public int ContainerWaypointId { get; set; }
        /// <summary>
        /// Sets the direction of the transfer relative to the container at ContainerWaypointId.
        /// </summary>
        public bool ToContainer { get; set; }
    }
}
