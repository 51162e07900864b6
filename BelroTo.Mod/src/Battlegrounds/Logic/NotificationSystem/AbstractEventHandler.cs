/*
 * Declares a callback that receives an AbstractEventDto from the notification system.
 */
using BelroTo.Common.Master.Dto.Epic.Events;

namespace BelroTo.Mod.Battlegrounds.Logic.NotificationSystem
{
    internal delegate void AbstractEventHandler( AbstractEventDto selected );
}
