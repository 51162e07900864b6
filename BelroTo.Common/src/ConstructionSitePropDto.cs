/*
 * Prop logic payload for a construction site: action id, stage, progress and the resources it
 * holds.
 */
using System.Collections.Generic;

namespace BelroTo.Common
{
    public class ConstructionSitePropDto : AbstractPropDto
    {
        public override PropLogicType Type => PropLogicType.ConstructionSite;
        public int ActionId { get; set; }
        /// <summary>
        /// Stage is a byte, so it can only range from 0 to 255.
        /// </summary>
        public byte Stage { get; set; }
        public float Progress { get; set; }
        public List<EpicResourceDto> ContainedResources { get; set; }
    }
}
