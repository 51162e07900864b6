/*
 * Registration view that bundles the current instance and its tick info, the kingdoms, every
 * instance, whether the player signed up, and the player's own record with passphrase.
 */
using System.Collections.Generic;
using BelroTo.Common.Master.Dto.Epic;

namespace BelroTo.Common.Master.Dto.EpicNew
{
    class EpicRegisterDto
    {
        public EpicInstanceDto EpicInstance { get; set; }
        public EpicTickInfoDto EpicTickInfo { get; set; }
        public List<KingdomDto> Kingdoms { get; set; }
        public List<EpicInstanceDto> EpicInstances { get; set; }
        public bool SignedUp { get; set; }
        public EpicPlayerWithPassphraseDto MyPlayer { get; set; }
    }
}
