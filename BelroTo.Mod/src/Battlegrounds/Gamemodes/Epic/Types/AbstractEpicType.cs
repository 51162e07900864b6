/*
 * Base for data-driven types loaded from JSON. FromToken fills the id and names, resolves group
 * names, and registers the type in each group's TypesInGroup. Group membership is transitive
 * through HasGroup, so EqualsIncludingGroup matches a type either to itself or to any group it
 * belongs to, directly or through nested groups.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types
{
    internal abstract class AbstractEpicType
    {
        public bool EqualsIncludingGroup(AbstractEpicType obj)
        {
            if (this == obj) return true;
            var group = obj as GroupType;
            if (group != null && HasGroup(group)) return true;
            return false;
        }

        public int Id { get; set; }
        public int LocalId { get; set; }
        public string MachineName { get; set; }
        public string Name { get; set; }
        public List<GroupType> Groups { get; set; }

        public bool HasGroup(GroupType group)
        {
            // Recurses through each group's own groups, so A in B and B in C makes A a member of
            // C.
            return Groups.Contains(group) || Groups.Any(type => type.HasGroup(group));
        }

        public override string ToString()
        {
            return MachineName;
        }

        public virtual void FromToken(JToken token)
        {
            Id = token["Id"].ToObject<int>();
            Name = token["Name"].ToString();
            MachineName = token["MachineName"].ToString();
            // Names that don't resolve give null entries, which are reported and skipped when
            // registering.
            Groups = token["Groups"].ToObject<List<string>>()
                .Select(EpicTypesClasses.TypeByName<GroupType>).ToList();
            foreach (var type in Groups)
            {
                if (type == null)
                {
                    Game.Message("Ooops, something wrong with groups for " + MachineName);
                    continue;
                }
                type.TypesInGroup.Add(this);
            }
        }

        public string GetModel(byte p)
        {
            return null;
        }

        /// <summary>
        /// Subclasses supply their grid index; the base throws.
        /// </summary>
        internal virtual int GridId()
        {
            throw new System.Exception("gridId not implemented in " + GetType());
        }

        internal bool EqualsIncludingGroup(IEnumerable<AbstractEpicType> enumerable)
        {
            return enumerable.Any(EqualsIncludingGroup);
        }
    }
}
