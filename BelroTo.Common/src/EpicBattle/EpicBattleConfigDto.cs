/*
 * Describes a battle setup by its Id and a list of spawn positions.
 */
using System.Collections.Generic;




namespace BelroTo.Common.EpicBattle


{
    class EpicBattleConfigDto

    {

        public long Id { get; set; }

        public List<EpicBattleSpawnPositionDto> SpawnPositions;


        public EpicBattleConfigDto()

        {

        }

    }


}
