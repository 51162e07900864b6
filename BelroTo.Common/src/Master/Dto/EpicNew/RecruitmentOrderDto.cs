/*
 * Recruitment order that names peasants and a troop loadout by id only.
 */
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Common.Master.Dto.EpicNew
{
    public class RecruitmentOrderDto
    {
        public RecruitmentOrderDto() { }

        public RecruitmentOrderDto(List<PeasantDto> peasants, TroopLoadoutDto loadout)
        {
            // Only ids are copied, so later changes to the peasant objects are not reflected. A
            // null peasant list or loadout throws.
            PeasantIds = peasants.Select(x => x.Id).ToList();
            TroopLoadoutId = loadout.Id;
        }

        public virtual long Id { get; set; }
        public virtual List<long> PeasantIds { get; set; }

        public virtual long TroopLoadoutId { get; set; }
    }
}
