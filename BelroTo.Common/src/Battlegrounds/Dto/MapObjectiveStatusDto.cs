/*
 * Gives an objective's live status: occupying and attacking clans, a StringID for whether an
 * attack can start, the attack event, player presence, seconds to start, and a marched-on flag.
 */
using System;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class MapObjectiveStatusDto
    {
        public Int64 Id { get; set; }
        public ClanMapStatusDto OccupyingClan { get; set; }
        public StringID CanInitiateAttack { get; set; }
        public Int64 AttackEvent { get; set; }
        public Boolean PlayerInEvent { get; set; }
        public Single EventStartingSeconds { get; set; }
        public ClanMapStatusDto AttackingClan { get; set; }
        public Boolean MarchedOn { get; set; }
    }
}
