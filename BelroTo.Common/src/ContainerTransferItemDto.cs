/*
 * Request to move one item, by id, between a character and a container prop; ToContainer sets the
 * direction.
 */
namespace BelroTo.Common
{
    public class ContainerTransferItemDto
    {
        public long PropId { get; set; }
        public long CharacterId { get; set; }
        public long ItemId { get; set; }
        public bool ToContainer { get; set; }
    }
}
