/*
 * An empty class that has only a parameterless constructor and carries no data.
 */
namespace BelroTo.Common.EpicBattle


{
    class EpicBattleDetailsDto

    {

        public EpicBattleDetailsDto()

        {

        }

    }


}
