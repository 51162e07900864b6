/*
 * Maps each CharacterSkill value to a fixed English label through a switch. Any value without a
 * case, such as an integer cast to the enum, throws ArgumentOutOfRangeException.
 */
using System;

namespace BelroTo.Common.Battlegrounds
{
    public static class CharacterSkillExtensions
    {
        /// <summary>
        /// Each of the four named skills returns its own name, so the label can be compared with
        /// the enum member directly.
        /// </summary>
        public static string GetName(this CharacterSkill skill)
        {
            switch (skill)
            {
                case CharacterSkill.Armor:
                    return "Armor";
                case CharacterSkill.Cavalry:
                    return "Cavalry";
                case CharacterSkill.Melee:
                    return "Melee";
                case CharacterSkill.Ranged:
                    return "Ranged";
                default:
                    throw new ArgumentOutOfRangeException($"Unknown character skill {skill}.");
            }
        }
    }
}
