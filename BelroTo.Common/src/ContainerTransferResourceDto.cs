/*
 * Same shape as the item transfer, but it moves a resource stack given by type, quality and
 * quantity.
 */
namespace BelroTo.Common
{
    public class ContainerTransferResourceDto
    {
        public long PropId { get; set; }
        public long CharacterId { get; set; }
        public EpicResourceDto Resource { get; set; }
        public bool ToContainer { get; set; }
    }
}
