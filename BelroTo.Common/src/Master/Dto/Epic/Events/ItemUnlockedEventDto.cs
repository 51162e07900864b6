/*
 * Event holding an unlocked item's name; its Type is always ItemUnlocked.
 */
namespace BelroTo.Common.Master.Dto.Epic.Events
{
    class ItemUnlockedEventDto : AbstractEventDto
    {
        public string ItemName { get; set; }
        public override GameEventType Type
        {
            get { return GameEventType.ItemUnlocked; }
        }
    }
}
