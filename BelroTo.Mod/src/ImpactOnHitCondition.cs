/*
 * Parses a textual hit condition into a list of entries and checks them against a dealt-damage hit
 * result. The rule text is split on "&&" into clauses, and each clause is split on spaces into a
 * field name, an optional operator and a value. A leading '!' on the field name negates that
 * clause. Each entry subclass compares one field of the result (damage, animation progress, impact
 * type or distance as a share of weapon length), and the base class applies the negation. A
 * condition is true only when all its entries are true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Melee;

namespace BelroTo.Mod
{
    internal class ImpactOnHitCondition
    {
        /// <summary>
        /// Base for one clause: subclasses supply the raw test and this class applies the negation.
        /// </summary>
        public abstract class AbstractImpactOnHitConditionEntry
        {
            /// <summary>
            /// Set by ParseString after construction, not through the constructors.
            /// </summary>
            public bool Negation;

            protected abstract bool IsTrueInternal(DealtDamageHitResult result);

            public bool IsTrue(DealtDamageHitResult result)
            {
                // XOR flips the raw result when Negation is set, so a raw true becomes false and a
                // raw false becomes true.
                return Negation ^ IsTrueInternal(result);
            }
        }

        public class DamageDealtImpactOnHitConditionEntry : AbstractImpactOnHitConditionEntry
        {
            private int _damage;
            private CompareOperator _operator;

            public DamageDealtImpactOnHitConditionEntry(CompareOperator @operator, int damage)
            {
                _damage = damage;
                _operator = @operator;
            }

            protected override bool IsTrueInternal(DealtDamageHitResult result)
            {
                return CompareWith(result.Damage);
            }

            private bool CompareWith(int damage)
            {
                // Every operator accepted by the parser is evaluated here.
                switch (_operator)
                {
                    case CompareOperator.Equal:
                        return damage == _damage;
                    case CompareOperator.HigherOrEqual:
                        return damage >= _damage;
                    case CompareOperator.LowerOrEqual:
                        return damage <= _damage;
                    case CompareOperator.Higher:
                        return damage > _damage;
                    case CompareOperator.Lower:
                        return damage < _damage;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public class AnimationProgressEntry : AbstractImpactOnHitConditionEntry
        {
            private float _progress;
            private CompareOperator _operator;

            public AnimationProgressEntry(CompareOperator @operator, float progress)
            {
                _operator = @operator;
                _progress = progress;
            }

            protected override bool IsTrueInternal(DealtDamageHitResult result)
            {
                return CompareWith(result.Progress);
            }

            private bool CompareWith(float progress)
            {
                switch (_operator)
                {
                    case CompareOperator.Equal:
                        // Exact float equality, so an equal clause matches only a progress of
                        // exactly that value.
                        return progress == _progress;
                    case CompareOperator.HigherOrEqual:
                        return progress >= _progress;
                    case CompareOperator.LowerOrEqual:
                        return progress <= _progress;
                    case CompareOperator.Higher:
                        return progress > _progress;
                    case CompareOperator.Lower:
                        return progress < _progress;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public class ImpactTypeEntry : AbstractImpactOnHitConditionEntry
        {
            private MeleeWeaponImpactType _type;

            public ImpactTypeEntry(MeleeWeaponImpactType type)
            {
                _type = type;
            }

            protected override bool IsTrueInternal(DealtDamageHitResult result)
            {
                return result.ImpactType == _type;
            }
        }

        /// <summary>
        /// Tests the hit's PercentageOfWeaponLength, not an absolute distance.
        /// </summary>
        public class DistanceEntry : AbstractImpactOnHitConditionEntry
        {
            private float _distance;
            private CompareOperator _operator;

            /// <summary>
            /// Takes the value before the operator, the reverse of the order in the damage and
            /// progress entries.
            /// </summary>
            public DistanceEntry(float distance, CompareOperator @operator)
            {
                _distance = distance;
                _operator = @operator;
            }

            protected override bool IsTrueInternal(DealtDamageHitResult result)
            {
                return CompareWith(result.PercentageOfWeaponLength);
            }


            private bool CompareWith(float distance)
            {
                switch (_operator)
                {
                    case CompareOperator.Equal:
                        return distance == _distance;
                    case CompareOperator.HigherOrEqual:
                        return distance >= _distance;
                    case CompareOperator.LowerOrEqual:
                        return distance <= _distance;
                    case CompareOperator.Higher:
                        return distance > _distance;
                    case CompareOperator.Lower:
                        return distance < _distance;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Left null by the implicit constructor and created in ParseString.
        /// </summary>
        public List<AbstractImpactOnHitConditionEntry> Entries;

        public bool IsTrue(DealtDamageHitResult result)
        {
            // An empty list makes All return true, so a rule with no clauses matches every hit.
            return Entries.All(entry => entry.IsTrue(result));
        }

        public static ImpactOnHitCondition ParseString(string rule)
        {
            var instance = new ImpactOnHitCondition();
            instance.Entries = new List<AbstractImpactOnHitConditionEntry>();

            // Example: "damage >= 30 && !progress < 0.5" gives two clauses. Against a hit with
            // Damage 40 and Progress 0.7, the first is true, and the second's raw test is false
            // but its negation makes it true, so the condition holds.
            string[] splits = rule.Split(new string[] {"&&"}, StringSplitOptions.RemoveEmptyEntries);
            foreach (var split in splits)
            {
                // Tokens must be separated by spaces: "damage>=30" is one token and falls to the
                // default case.
                string[] subsplit = split.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
                bool negation = false;

                // The '!' must touch the field name. A lone '!' leaves an empty name that reaches
                // the default case and throws.
                if (subsplit[0][0] == '!')
                {
                    subsplit[0] = subsplit[0].Substring(1);
                    negation = true;
                }

                // A clause with fewer tokens than its form needs throws when subsplit is indexed.
                switch (subsplit[0])
                {
                    case "damage":
                        // Progress and distance values are parsed with the invariant culture, so
                        // '.' is always the decimal separator.
                        instance.Entries.Add(new DamageDealtImpactOnHitConditionEntry(OperatorFromString(subsplit[1]),
                            int.Parse(subsplit[2])));
                        break;
                    case "progress":
                        instance.Entries.Add(new AnimationProgressEntry(OperatorFromString(subsplit[1]),
                            float.Parse(subsplit[2], CultureInfo.InvariantCulture)));
                        break;
                    // Type clauses take the enum name as the second token and have no operator.
                    // Enum.Parse here is case-sensitive and throws on an unknown name.
                    case "type":
                        instance.Entries.Add(
                            new ImpactTypeEntry(
                                (MeleeWeaponImpactType) Enum.Parse(typeof(MeleeWeaponImpactType), subsplit[1])));
                        break;
                    case "distance":
                        instance.Entries.Add(new DistanceEntry(float.Parse(subsplit[2], CultureInfo.InvariantCulture),
                            OperatorFromString(subsplit[1])));
                        break;
                    default:
                        throw new Exception("Wrong condition: " + split);
                }

                // This works because every case above adds exactly one entry or throws, so the
                // last entry belongs to this clause.
                instance.Entries.Last().Negation = negation;
            }

            return instance;
        }

        /// <summary>
        /// Only these five spellings are accepted, and anything else, including "!=", throws.
        /// </summary>
        private static CompareOperator OperatorFromString(string s)
        {
            switch (s)
            {
                case "==":
                    return CompareOperator.Equal;
                case ">":
                    return CompareOperator.Higher;
                case ">=":
                    return CompareOperator.HigherOrEqual;
                case "<":
                    return CompareOperator.Lower;
                case "<=":
                    return CompareOperator.LowerOrEqual;
                default:
                    throw new Exception("Can't parse compare operator: " + s);
            }
        }
    }
}
