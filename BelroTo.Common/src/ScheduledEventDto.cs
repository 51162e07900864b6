using System;

namespace BelroTo.Common
{
    /// <summary>
    /// An upcoming event of one region, as listed on the main menu.
    /// </summary>
    public class ScheduledEventDto
    {
        public string Name { get; set; }
        public string Region { get; set; }
        public DateTime WhenUtc { get; set; }
    }
}
