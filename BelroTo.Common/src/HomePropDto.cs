/*
 * Prop logic payload for a home, holding the same two lists, items and resources, as the container
 * payload.
 */
using System.Collections.Generic;

namespace BelroTo.Common
{
    public class HomePropDto : AbstractPropDto
    {
        public override PropLogicType Type => PropLogicType.Home;
        public List<EpicItemDto> ContainedItems { get; set; }
        public List<EpicResourceDto> ContainedResources { get; set; }
    }
}
