/*
 * Item record: type, current and maximum quality stored as bytes (0 to 255), and a name.
 */
namespace BelroTo.Common
{
    public class EpicItemDto
    {
        public virtual long Id { get; set; }
        public int TypeId { get; set; }
        public byte CurrentQuality { get; set; }
        public byte MaxQuality { get; set; }
        public string Name { get; set; }
    }
}
