/*
 * Prop logic payload for a container, holding its items and its resources in two separate lists.
 */
using System.Collections.Generic;

namespace BelroTo.Common
{
    public class ContainerPropDto : AbstractPropDto
    {
        public override PropLogicType Type => PropLogicType.Container;
        public List<EpicItemDto> ContainedItems { get; set; }
        public List<EpicResourceDto> ContainedResources { get; set; }
    }
}
