/*
 * Holds a perk's id, type, name, description, tier, cost and skill as public fields.
 */
using System;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class PerkDto
    {
        public Int32 Id;
        public CharacterPerk Type;
        public String Name;
        public String Description;
        public Int32 Tier;
        public Int32 Cost;
        public CharacterSkill Skill;

        /// <summary>
        /// Returns a new PerkDto with each field copied one by one, so assigning a field on the
        /// copy leaves the original unchanged.
        /// </summary>
        public PerkDto Clone()
        {
            return new PerkDto
                   {
                       Id = Id,
                       Type = Type,
                       Name = Name,
                       Description = Description,
                       Tier = Tier,
                       Cost = Cost,
                       Skill = Skill,
                   };
        }
    }
}
