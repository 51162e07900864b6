/*
 * Carries a scheduled battle's id, source, initiating player name and server type as settable
 * properties.
 */
namespace BelroTo.Common.Dto
{
    public class ScheduledBattleDto
    {
        public long Id { get; set; }
        public ScheduledBattleSource Source { get; set; }
        public string InitiatingPlayerName { get; set; }
        public ServerType ServerType { get; set; }
    }
}
