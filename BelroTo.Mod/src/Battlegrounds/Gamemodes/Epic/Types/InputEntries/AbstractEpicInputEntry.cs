/*
 * Describes what a recipe or action accepts: one concrete type, or any member of a group.
 * FromJToken reads the "Type" string and hands the token to the matching subclass. Each subclass
 * answers Matches for the kinds of thing it can accept and returns false for every other kind.
 * Inventory output entries are checked by wrapping their type in a fresh EpicItem or EpicResource
 * and reusing those Matches overloads. Item entries can also write their type id into a network
 * message and read it back.
 */
using System;
using Newtonsoft.Json.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.OutputEntries;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.InputEntries
{
    abstract class AbstractEpicInputEntry
    {
        public GroupType Group { get; set; }
        /// <summary>
        /// True when Group is set; matching then tests group membership instead of equality with
        /// Type.
        /// </summary>
        public bool IsGroup {
            get => Group != null;
        }

        public abstract bool Matches(PropGridCellObject prop);
        public abstract bool Matches(PropType type);
        public abstract bool Matches(EpicItem item);
        public abstract bool Matches(EpicResource resource);
        public abstract string Name { get; }
        /// <summary>
        /// Only the output entry's Type is copied into the wrapper, so quality and quantity play no
        /// part. Output entries of any other kind give false.
        /// </summary>
        public bool Matches(AbstractEpicInventoryOutputEntry entry)
        {
            if(entry is ItemInventoryOutputEntry item)
                return Matches(new EpicItem() { Type = item.Type });
            if(entry is ResourceInventoryOutputEntry resource)
                return Matches(new EpicResource() { Type = resource.Type });
            return false;
        }

        public abstract EpicEntryType EntryType { get; }

        /// <summary>
        /// The "Type" value is compared case-sensitively against the three known kinds, and any
        /// other value throws.
        /// </summary>
        public static AbstractEpicInputEntry FromJToken(JToken token)
        {
            string type = token["Type"].ToString();
            if(type == "Item")
                return ItemInputEntry.FromJToken(token);
            if(type == "Resource")
                return ResourceInputEntry.FromJToken(token);
            if(type == "Prop")
                return PropInputEntry.FromJToken(token);
            throw new System.Exception("Invalid token");
        }
    }
    abstract class AbstractEpicInputEntry<T> : AbstractEpicInputEntry
        where T : AbstractEpicType
    {
        public T Type { get; set; }
        public override string Name => Type.Name;
    }

    class ItemInputEntry : AbstractEpicInputEntry<EpicItemType>, INetmsgTransmissionType
    {
        public override bool Matches(PropGridCellObject prop) => false;
        public override bool Matches(PropType type) => false;
        /// <summary>
        /// For a group entry, an item of any type that HasGroup(Group) matches; otherwise the
        /// item's type must be the same object as Type.
        /// </summary>
        public override bool Matches(EpicItem item)
            => IsGroup ? item.Type.HasGroup(Group) : item.Type == Type;
        public override bool Matches(EpicResource resource) => false;

        public override EpicEntryType EntryType => EpicEntryType.Item;

        public static ItemInputEntry FromJToken(JToken token)
        {
            // A JSON null yields a null entry, so callers can receive null instead of an entry.
            if(token.Type == JTokenType.Null)
                return null;
            // "MachineName" names a group when IsGroup is true and an item type otherwise; the
            // other property stays null. TypeByName throws when no entry has that name.
            bool isGroup = token["IsGroup"].Value<bool>();
            return new ItemInputEntry()
            {
                Group = isGroup ? EpicTypesClasses.TypeByName<GroupType>(token["MachineName"].ToString()) : null,
                Type = isGroup ? null : EpicTypesClasses.TypeByName<EpicItemType>(token["MachineName"].ToString()),
            };
        }

        public override string ToString()
        {
            if(Type != null)
                return Type.Name;
            // Reached only when Type is null, which is the group-entry case.
            return $"Any {Group.Name}";
        }

        /// <summary>
        /// The id is written in 16 bits and FromNetmsg reads 16 bits, so the two widths must stay
        /// in step. Only Type is sent; Group is not carried.
        /// </summary>
        public void NetmsgPut(Message message)
        {
            message.PutInt(Type.Id, 16);
        }

        public void FromNetmsg(Message message, Player sender)
        {
            // Sets only Type; Group keeps whatever value it already had.
            int id = message.TakeInt(16);
            Type = EpicTypesClasses.TypeById<EpicItemType>(id);
        }
    }
}
