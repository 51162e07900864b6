/*
 * Mute event holding a player's Steam id and the time the mute lasts until; Type is always
 * PlayerMuted.
 */
using System;

namespace BelroTo.Common.Master.Dto.Epic.Events
{
    class PlayerMutedEventDto : AbstractEventDto
    {
        public long PlayerSteamId;
        public DateTime MutedUntil;

        public override GameEventType Type
        {
            get { return GameEventType.PlayerMuted; }
        }
    }
}
