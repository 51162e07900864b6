/*
 * A public summary of one battle: both sides' ids, names, troop and player counts, status and
 * start time.
 */
using System;


namespace BelroTo.Common.EpicBattle

{

    public class EpicBattleShortInformationDto

    {

        public long Id;


        public long Attacker;


        public long Defender;


        public EpicBattleStatus Status;


        public string AttackersName;


        public string DefendersName;


        public int AttackersTroopsCount;


        public int DefendersTroopsCount;


        public int AttackerPlayersCount;


        public int DefenderPlayersCount;


        public bool PlayersCompaniesInBattle;


        public DateTime StartingTime;
        /// <summary>
        /// Because it is nested, other code refers to it as
        /// EpicBattleShortInformationDto.EpicBattleStatus; its values are 0, 1, 2 in the declared
        /// order.
        /// </summary>
        public enum EpicBattleStatus
        {
            Scheduled,
            Started,
            Finished
        }
    }

}
