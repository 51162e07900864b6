/*
 * Item pick result: the source prop by tile id and version, the character id, and the item's local
 * id.
 */
namespace BelroTo.Common
{
    public class PickItemResultDto
    {
        public GridTileIdDto Prop { get; set; }
        public int PropVersion { get; set; }
        public long CharacterId { get; set; }
        public int ItemLocalId { get; set; }
    }
}
