/*
 * Carries one participant's Steam id, join code, kingdom id and an integer value for each combat
 * stat.
 */
using System.Collections.Generic;



using System.Collections.Generic;


namespace BelroTo.Common.EpicBattle


{
    class EpicBattlePlayerDto

    {

        public long SteamId;

        public string JoinCode;

        public Dictionary<CombatStats, int> CombatSkills;

        public long KingdomId;

    }


}
