/*
 * One spawn point: a team id, a position, and the companies listed for it.
 */
using System.Collections.Generic;



using System.Collections.Generic;


namespace BelroTo.Common.EpicBattle


{
    class EpicBattleSpawnPositionDto

    {

        public int TeamId;

        public List<EpicBattleCompanyDto> Companies;

        public Vector3Dto Position;

    }


}
