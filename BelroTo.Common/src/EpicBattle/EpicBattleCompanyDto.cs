/*
 * Holds no data yet; spawn positions group instances of it in lists.
 */
namespace BelroTo.Common.EpicBattle


{
    class EpicBattleCompanyDto

    {

        public EpicBattleCompanyDto()

        {

        }

    }


}
