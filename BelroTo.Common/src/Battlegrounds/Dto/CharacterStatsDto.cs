/*
 * Defines a character's skill and stat blocks, each with four int values, a factory for minimum
 * values, an enum-keyed indexer, a copy method and a pairwise + operator. The indexer lets code
 * that loops over CharacterSkill or CharacterStat values read and write the matching property
 * without its own switch. Both Clone and + return new objects and leave their operands unchanged.
 */
using System;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class CharacterSkillsDto
    {
        /// <summary>
        /// Every skill floors at 1, whereas the points factory gives zeros and the stats factory
        /// gives 3.
        /// </summary>
        public static CharacterSkillsDto CreateWithMinValues() => new CharacterSkillsDto { Melee = 1, Ranged = 1, Cavalry = 1, Armor = 1 };
        public virtual int Melee { get; set; }
        public virtual int Ranged { get; set; }
        public virtual int Cavalry { get; set; }
        public virtual int Armor { get; set; }

        /// <summary>
        /// Maps each CharacterSkill member to its property; the getter and setter go through the
        /// same four cases.
        /// </summary>
        public int this[CharacterSkill skill]
        {
            get
            {
                switch (skill)
                {
                    case CharacterSkill.Melee: return Melee;
                    case CharacterSkill.Ranged: return Ranged;
                    case CharacterSkill.Cavalry: return Cavalry;
                    case CharacterSkill.Armor: return Armor;
                    // Any value outside the four named cases, such as an integer cast to the enum,
                    // throws ArgumentOutOfRangeException naming the skill parameter.
                    default:
                        throw new ArgumentOutOfRangeException("skill", string.Format("Invalid value {0}", skill));
                }
            }
            set
            {
                switch (skill)
                {
                    case CharacterSkill.Melee:
                        Melee = value;
                        break;
                    case CharacterSkill.Ranged:
                        Ranged = value;
                        break;
                    case CharacterSkill.Cavalry:
                        Cavalry = value;
                        break;
                    case CharacterSkill.Armor:
                        Armor = value;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("skill", string.Format("Invalid value {0}", skill));
                }
            }
        }

        /// <summary>
        /// Copies all four skills into a new object.
        /// </summary>
        public CharacterSkillsDto Clone()
        {
            return new CharacterSkillsDto
            {
                Melee = Melee,
                Ranged = Ranged,
                Cavalry = Cavalry,
                Armor = Armor
            };
        }

        /// <summary>
        /// Adds per skill, e.g. a minimum block plus one with only Melee 2 yields Melee 3 and the
        /// other skills 1. A null operand throws NullReferenceException.
        /// </summary>
        public static CharacterSkillsDto operator +(
            CharacterSkillsDto a,
                CharacterSkillsDto b
                ) =>
        new CharacterSkillsDto()
        {
            Armor = a.Armor + b.Armor,
            Cavalry = a.Cavalry + b.Cavalry,
            Melee = a.Melee + b.Melee,
            Ranged = a.Ranged + b.Ranged
        };
    }
}

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class CharacterStatsDto
    {
        /// <summary>
        /// Every stat floors at 3; unlike the skill block, these properties are not virtual.
        /// </summary>
        public static CharacterStatsDto CreateWithMinValues() => new CharacterStatsDto { Health = 3, Damage = 3, MovementSpeed = 3, AttackSpeed = 3 };
        public int Health { get; set; }
        public int Damage { get; set; }
        public int MovementSpeed { get; set; }
        public int AttackSpeed { get; set; }

        /// <summary>
        /// Uses the same mapping as the skill indexer, keyed by CharacterStat; unnamed values throw
        /// ArgumentOutOfRangeException for stat.
        /// </summary>
        public int this[CharacterStat stat]
        {
            get
            {
                switch (stat)
                {
                    case CharacterStat.Health:
                        return Health;
                    case CharacterStat.Damage:
                        return Damage;
                    case CharacterStat.MovementSpeed:
                        return MovementSpeed;
                    case CharacterStat.AttackSpeed:
                        return AttackSpeed;
                    default:
                        throw new ArgumentOutOfRangeException("stat", string.Format("Invalid value {0}", stat));
                }
            }
            set
            {
                switch (stat)
                {
                    case CharacterStat.Health:
                        Health = value;
                        break;
                    case CharacterStat.Damage:
                        Damage = value;
                        break;
                    case CharacterStat.MovementSpeed:
                        MovementSpeed = value;
                        break;
                    case CharacterStat.AttackSpeed:
                        AttackSpeed = value;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("stat", string.Format("Invalid value {0}", stat));
                }
            }
        }

        /// <summary>
        /// Copies all four stats into a new object.
        /// </summary>
        public CharacterStatsDto Clone()
        {
            return new CharacterStatsDto
            {
                Health = Health,
                Damage = Damage,
                MovementSpeed = MovementSpeed,
                AttackSpeed = AttackSpeed,
            };
        }

        /// <summary>
        /// Sums each stat, e.g. two minimum blocks give 6 in all four. A null operand throws
        /// NullReferenceException.
        /// </summary>
        public static CharacterStatsDto operator +(
          CharacterStatsDto a,
               CharacterStatsDto b
               ) =>
        new CharacterStatsDto()
        {
            AttackSpeed = a.AttackSpeed + b.AttackSpeed,
            Damage = a.Damage + b.Damage,
            Health = a.Health + b.Health,
            MovementSpeed = a.MovementSpeed + b.MovementSpeed
        };


    }
}
