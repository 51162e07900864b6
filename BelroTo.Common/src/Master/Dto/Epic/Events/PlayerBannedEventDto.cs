/*
 * Ban event naming a player by Steam id in a public field; Type is always PlayerBanned.
 */
using System;

namespace BelroTo.Common.Master.Dto.Epic.Events
{
    class PlayerBannedEventDto : AbstractEventDto
    {
        public long PlayerSteamId;
        public override GameEventType Type
        {
            get { return GameEventType.PlayerBanned; }
        }
    }
}
