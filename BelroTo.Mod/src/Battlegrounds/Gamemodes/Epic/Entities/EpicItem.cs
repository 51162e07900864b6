/*
 * Game-mode item defined by its type and a current and maximum quality byte. IsSame compares only
 * Id, while CanBeUsedAs requires the very same instance. NetmsgPut and FromNetmsg write and read
 * the id, the type id in 16 bits and both qualities in 8 bits each, in the same order.
 */
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities
{
    internal class EpicItem : EpicEntity, INetmsgTransmissionType, IInventoryElement
    {
        /// <summary>
        /// Passed as the id width to PutLong and TakeLong; it has the same value as
        /// EpicCharacter.MaxBitsAgentId.
        /// </summary>
        public const byte MaxBytesId = 64;
        public const byte MaxBytesType = 10;
        public byte CurrentQuality;
        public byte MaxQuality;

        public EpicItem() { }

        /// <summary>
        /// Both qualities start at 0.
        /// </summary>
        public EpicItem(EpicItemType type)
        {
            MaxQuality = 0;
            CurrentQuality = 0;
            Type = type;
        }

        public EpicItem(int typeId)
        {
            MaxQuality = 0;
            CurrentQuality = 0;
            Type = EpicTypesClasses.TypeById<EpicItemType>(typeId);
        }

        public string Description => GetName() + " ( " + CurrentQuality + " / " + MaxQuality + " )";

        public EpicItemType Type { get; set; }

        /// <summary>
        /// The type's weight plus the recursive weight of any contained items. For example, type
        /// weight 5 holding items of weight 2 and 3 gives 10.
        /// </summary>
        public int Weight => Type.Weight + (ContainedItems != null ? ContainedItems.Sum(x => x.Weight) : 0);
        public long Id { get; set; }

        public string Name()
        {
            return Type.Name;
        }

        string IInventoryElement.Description()
        {
            return Type.Name;
        }

        public bool IsSame(IInventoryElement element)
        {
            if (!(element is EpicItem item)) return false;
            return item.Id == Id;
        }

        public byte GetQuality => CurrentQuality;

        /// <summary>
        /// Reference equality, unlike IsSame, so another instance with the same Id does not
        /// qualify.
        /// </summary>
        public bool CanBeUsedAs(IInventoryElement element)
        {
            return element == this;
        }

        public void NetmsgPut(Message message)
        {
            message.PutLong(Id, MaxBytesId);
            message.PutInt(Type.Id, 16);
            message.PutInt(CurrentQuality, 8);
            message.PutInt(MaxQuality, 8);
        }

        public void FromNetmsg(Message message, Player sender)
        {
            Id = message.TakeLong(MaxBytesId);
            // The type is resolved by id, so sender and receiver need the same type table.
            Type = EpicTypesClasses.TypeById<EpicItemType>((short)message.TakeInt(16));
            CurrentQuality = (byte)message.TakeInt(8);
            MaxQuality = (byte)message.TakeInt(8);
        }

        public override string ToString()
        {
            return "Id: " + Id + ", Name: " + Type.Name + ", Q: " + CurrentQuality + "/" + MaxQuality;
        }

        public override string GetName()
        {
            return Type.Name;
        }
    }
}
