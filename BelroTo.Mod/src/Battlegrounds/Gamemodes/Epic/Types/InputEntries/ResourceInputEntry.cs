/*
 * Describes a required quantity of a resource, given either as one resource type or as a group. It
 * is read from JSON through FromJToken and sent between peers as two integers: the type id, then
 * the quantity. Only resources can match; props, prop types and items never do. ToString renders
 * the entry for display, such as "3 of Wood" or "3 of any Fuel".
 */
using System;
using Newtonsoft.Json.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.InputEntries
{
    internal class ResourceInputEntry : AbstractEpicInputEntry<EpicResourceType>, INetmsgTransmissionType
    {
        public int Quantity { get; set; }

        public override bool Matches(PropGridCellObject prop)
        {
            return false;
        }

        public override bool Matches(EpicItem item)
        {
            return false;
        }

        /// <summary>
        /// Compares types only: quantity and group are ignored, so a stack of any size matches.
        /// </summary>
        public override bool Matches(EpicResource resource)
        {
            return this.Type == resource.Type;
        }

        public override bool Matches(PropType type)
        {
            return false;
        }

        public override EpicEntryType EntryType
        {
            get { return EpicEntryType.Resource; }
        }

        /// <summary>
        /// Returns null for a JSON null. As in the prop entry, IsGroup decides whether MachineName
        /// names a group or a resource type, and Quantity is read in both cases.
        /// </summary>
        public static ResourceInputEntry FromJToken(JToken token)
        {
            if (token.Type == JTokenType.Null)
                return null;
            bool is_group = token["IsGroup"].Value<bool>();
            return new ResourceInputEntry
            {
                Group = is_group ? EpicTypesClasses.TypeByName<GroupType>(token["MachineName"].ToString()) : null,
                Type = is_group ? null : EpicTypesClasses.TypeByName<EpicResourceType>(token["MachineName"].ToString()),
                Quantity = token["Quantity"].Value<int>()
            };
        }

        public override string ToString()
        {
            return this.Quantity + " of " + (this.Type != null ? this.Type.Name : "any " + this.Group.Name);
        }

        /// <summary>
        /// Writes the type id and then the quantity, the same order in which FromNetmsg reads them.
        /// Group is not sent, so a received entry has only Type and Quantity.
        /// </summary>
        public void NetmsgPut(Message message)
        {
            message.PutInt(Type.Id);
            message.PutInt(Quantity);
        }

        public void FromNetmsg(Message message, Player sender)
        {
            int type_id = message.TakeInt();
            // The id sent by NetmsgPut is resolved back to a resource type through the type
            // registry.
            this.Type = EpicTypesClasses.TypeById<EpicResourceType>(type_id);
            this.Quantity = message.TakeInt();
        }
    }
}
