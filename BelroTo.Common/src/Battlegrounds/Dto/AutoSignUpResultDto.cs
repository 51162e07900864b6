/*
 * Holds the outcome of an automatic sign-up: a result string, the event id and that event's server
 * type.
 */
using System;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class AutoSignUpResultDto
    {
        public AutoSignUpResultDto()
        {
            // EventID starts at -1, so a result that never assigns an event reads -1 rather than
            // 0.
            EventID = -1;
        }

        public StringDto Result { get; set; }
        public Int64 EventID { get; set; }
        public ServerType EventServerType { get; set; }
    }
}
