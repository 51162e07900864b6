/*
 * Event linking a player's Steam id to a squad id; Type is always PlayerSquadChanged.
 */
using System;

namespace BelroTo.Common.Master.Dto.Epic.Events
{
    class PlayerSquadChangedEventDto : AbstractEventDto
    {
        public long PlayerSteamId;
        public long SquadId;
        public override GameEventType Type
        {
            get { return GameEventType.PlayerSquadChanged; }
        }
    }
}
