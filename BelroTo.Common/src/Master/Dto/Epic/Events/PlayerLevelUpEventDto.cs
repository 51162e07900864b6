/*
 * Level-up event carrying a level number; Type is always PlayerLevelUp.
 */
using System;

namespace BelroTo.Common.Master.Dto.Epic.Events
{
    class PlayerLevelUpEventDto : AbstractEventDto
    {
        public int Level { get; set; }
        public override GameEventType Type
        {
            get { return GameEventType.PlayerLevelUp; }
        }
    }
}
