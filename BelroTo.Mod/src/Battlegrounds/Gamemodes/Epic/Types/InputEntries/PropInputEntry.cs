/*
 * Describes a requirement for a prop, given either as one exact prop type or as any prop in a
 * group. FromJToken sets exactly one of Type and Group, and the Matches overloads and ToString
 * depend on that. Only prop grid objects and prop types can match; items and resources never do.
 * The entry reports itself as a Prop entry so that callers can tell the entry kinds apart.
 */
using Newtonsoft.Json.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.InputEntries
{
    internal class PropInputEntry : AbstractEpicInputEntry<PropType>
    {
        /// <summary>
        /// A single-type entry needs the exact prop type. A group entry accepts any prop whose type
        /// belongs to the group.
        /// </summary>
        public override bool Matches(PropGridCellObject prop)
        {
            if (!this.IsGroup)
                return prop.PropType == this.Type;
            if (prop.PropType.HasGroup(this.Group))
                return true;
            return false;
        }

        /// <summary>
        /// Compares Type only and ignores Group.
        /// </summary>
        public override bool Matches(PropType type)
        {
            return type == this.Type;
        }

        public override bool Matches(EpicItem item)
        {
            return false;
        }

        public override bool Matches(EpicResource resource)
        {
            return false;
        }

        public override EpicEntryType EntryType
        {
            get { return EpicEntryType.Prop; }
        }

        /// <summary>
        /// Returns null for a JSON null. MachineName is resolved as a group name or as a prop type
        /// name, depending on IsGroup.
        /// </summary>
        public static PropInputEntry FromJToken(JToken token)
        {
            if (token.Type == JTokenType.Null)
                return null;
            bool is_group = token["IsGroup"].Value<bool>();
            return new PropInputEntry()
            {
                Group = is_group ? EpicTypesClasses.TypeByName<GroupType>(token["MachineName"].ToString()) : null,
                Type = is_group ? null : EpicTypesClasses.TypeByName<PropType>(token["MachineName"].ToString())
            };
        }

        /// <summary>
        /// Falls back to the group name whenever Type is null, for example "Any Tools".
        /// </summary>
        public override string ToString()
        {
            if (this.Type != null)
                return this.Type.Name;
            return "Any " + this.Group.Name;
        }
    }
}
