/*
 * Base event shape with an id, a Steam id and a character name; each concrete subclass must supply
 * Type.
 */
namespace BelroTo.Common.Master.Dto.Epic.Events
{
    public abstract class AbstractEventDto
    {
        public long Id { get; set; }
        public long SteamId { get; set; }

        public string CharacterName { get; set; }
        public abstract GameEventType Type { get; }
    }
}
