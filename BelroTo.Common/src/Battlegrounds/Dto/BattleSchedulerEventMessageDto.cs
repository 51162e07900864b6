/*
 * Holds one typed text message for a scheduled event; SetMessage only assigns Message.
 */
using System;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class BattleSchedulerEventMessageDto
    {
        /// <summary>
        /// The last four names are aliases of the first four, so EventOwnerAttacker equals
        /// AttackSignUp and so on; only four distinct values exist, and ToString on a value may
        /// return either alias.
        /// </summary>
        public enum MessageType
        {
            AttackSignUp,
            AttackTeam,
            DefendSignUp,
            DefendTeam,
            EventOwnerAttacker = AttackSignUp,
            EventOwnerDefender = DefendSignUp,
            OneAttacker = AttackTeam,
            OneDefender = DefendTeam,
        };

        public MessageType Type { get; set; }
        public String Message { get; set; }

        public void SetMessage(String m)
        {
            Message = m;
        }
    }
}
