/*
 * Pairs one movement order with a list of ids that share it.
 */
using System.Collections.Generic;
using BelroTo.Common.Master.Dto.EpicNew.History;

namespace BelroTo.Common.Master.Dto.EpicNew
{
    public class GroupMovementOrderDto
    {
        public List<long> Ids;
        public MovementOrderDto MovementOrder;
    }
}
