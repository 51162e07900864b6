/*
 * Records one equipment entry: its id, the slot and the item id held there.
 */
namespace BelroTo.Common.Battlegrounds.Dto
{
    public class EquipmentDto
    {
        public long Id { get; set; }

        public EquipmentSlot Slot { get; set; }

        public long ItemId { get; set; }
    }
}
