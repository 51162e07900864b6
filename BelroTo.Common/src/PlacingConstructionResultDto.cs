/*
 * Result of placing a construction: the new prop object, a last-step flag, the character id, a
 * resource list, tagged prop logic and the action id.
 */
using System.Collections.Generic;

namespace BelroTo.Common
{
    public class PlacingConstructionResultDto
    {
        public PropObjectDto PropObject { get; set; }
        public bool IsLastStep { get; set; }
        public long CharacterId { get; set; }
        public List<EpicResourceDto> Resources { get; set; }
        public PropLogicDto PropLogic { get; set; }
        public int ActionId { get; set; }
    }
}
