/*
 * Pause window identified by id, with start and end times and a text reason.
 */
using System;

namespace BelroTo.Common.Master.Dto.EpicNew.Events
{
    class PauseEventDto
    {
        public long Id { get; set; }
        public DateTime PauseStart { get; set; }
        public DateTime PauseEnd { get; set; }
        public string Reason { get; set; }
    }
}
