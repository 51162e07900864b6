/*
 * Global map snapshot holding a list of army records and a list of settlement records.
 */
using System.Collections.Generic;

namespace BelroTo.Common
{
    public class GlobalMapInfoDto
    {
        public virtual IList<DeprecatedArmyDto> Armies { get; set; }
        public virtual IList<GlobalMapSettlementDto> Settlements { get; set; }
    }
}
