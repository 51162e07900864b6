/*
 * Parses a condition string into a list of entry objects and tests them against a melee, ranged or
 * fall hit. FromString splits the string on "&&" and reads the first space-separated token of each
 * part as a keyword, which may carry a "!" prefix. For each part it adds one entry subclass, built
 * from the part's remaining tokens. Each entry's public IsTrue methods XOR the subclass result
 * with its Negation flag, and the outer IsTrue methods require every entry to hold. Bone group
 * names are looked up in the static HitAnimations.BonesGroups, so that dictionary must be filled
 * before parsing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common.Common;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
	class HitAnimationCondition
	{
		/// <summary>
		/// Filled by FromString in the order the parts appear. An empty list makes every IsTrue
		/// method return true, because All is true for no elements.
		/// </summary>
		public List<AbstractHitAnimationHitConditionEntry> Entries;

		/// <summary>
		/// All stops at the first entry that returns false, so entries after it are not evaluated
		/// for that hit.
		/// </summary>
		public bool IsTrueMelee(Agent agent, Agent source, Common.Common.Bones bone, float angleBetweenAgents, int attackAngle, int damage)
		{
			return Entries.All(entry => entry.IsTrueMelee(agent, source, bone, angleBetweenAgents, attackAngle, damage));
		}

		public bool IsTrueRanged(Agent agent, Common.Common.Bones bone, ProjectileData projectile, float angleOfHit, int damage)
		{
			return Entries.All(entry => entry.IsTrueRanged(agent, bone, projectile, angleOfHit, damage));
		}

		public bool IsTrueFall(Agent agent, int damage)
		{
			return Entries.All(entry => entry.IsTrueFall(agent, damage));
		}

		public static HitAnimationCondition FromString(string condition)
		{
			var result = new HitAnimationCondition
			{
				Entries = new List<AbstractHitAnimationHitConditionEntry>(),
			}; 
			// Splits on "&&" only and drops empty pieces. "a && && b" gives two parts, and an
			// empty string gives none, which yields a condition with no entries.
			var splittedConditions = condition.Split(new string[] { "&&" }, StringSplitOptions.RemoveEmptyEntries);
			foreach (var splittedCondition in splittedConditions)
			{
				// Tokens must be separated by spaces. "damage >= 50" gives three tokens, but
				// "damage>=50" is one token, which reaches the default case and throws.
				var splitter = splittedCondition.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
				bool negation = false;
				// Only the keyword token loses its "!". "!damage < 10" becomes keyword "damage"
				// with negation true.
				if (splitter[0][0] == '!')
				{
					splitter[0] = splitter[0].Substring(1);
					negation = true;
				}
				switch (splitter[0])
				{
					case "bone":
						// Skips the first two tokens, so bone names start at the third token and
						// the second token is ignored whatever it holds. Enum.Parse throws
						// ArgumentException for a name that is not a Bones member.
						var bones = splitter.SkipWhile((s, i) => i < 2)
							.Select(s => (Common.Common.Bones) Enum.Parse(typeof (Common.Common.Bones), s)).ToArray();
						result.Entries.Add(new BoneHitAnimationConditionEntry(bones));
						break;
					case "boneGroup":
						// The group name comes from the second token. An unknown name throws
						// KeyNotFoundException from the dictionary indexer.
						result.Entries.Add(new BoneHitAnimationConditionEntry(HitAnimations.BonesGroups[splitter[1]]));
						break;
					case "angle":
					{
						// The second token is the minimum and the third is the maximum.
						result.Entries.Add(new AngleBetweenTargetAndSourceEntry(float.Parse(splitter[1]), float.Parse(splitter[2])));
					}
						break;
					case "attackAngle":
					{
						result.Entries.Add(new AttackAngleEntry(float.Parse(splitter[1]), float.Parse(splitter[2])));
					}
						break;
					case "weaponType":
					{
						// As with "bone", tokens from the third on are parsed, here as WeaponType
						// names.
						WeaponType[] weaponTypes = splitter.SkipWhile((s, i) => i < 2).Select(s => (WeaponType)Enum.Parse(typeof(WeaponType), s)).ToArray();
						result.Entries.Add(new OpponentWeaponTypeEntry(weaponTypes));
					}
						break;
					case "projectileType":
					{
						// Only the second token is read, and any further tokens are ignored.
						var projectileType = (ProjectileType)Enum.Parse(typeof (ProjectileType), splitter[1]);
						result.Entries.Add(new ProjectileTypeEntry(projectileType));
					}
						break;
					case "damage":
					{
						// "damage > 20" yields operator Higher and threshold 20, so a hit of 21
						// matches and a hit of 20 does not.
						result.Entries.Add(new DamageDealtEntry(OperatorFromString(splitter[1]), int.Parse(splitter[2])));
					}
						break;
					default:
						throw new Exception("Wrong condition: " + splittedCondition);
				}
				// Every non-default case adds exactly one entry and the default case throws, so
				// Last() is the entry just built for this part. This line has to stay after the
				// switch for that reason.
				result.Entries.Last().Negation = negation;
			}

			return result;
		}

		/// <summary>
		/// Maps the five supported operator tokens. Anything else, such as "!=", throws.
		/// </summary>
		private static CompareOperator OperatorFromString(string s)
		{
			switch (s)
			{
				case "==":  return CompareOperator.Equal;
				case ">":   return CompareOperator.Higher;
				case ">=":  return CompareOperator.HigherOrEqual;
				case "<":   return CompareOperator.Lower;
				case "<=":  return CompareOperator.LowerOrEqual;
				default: throw new Exception("Can't parse compare operator: " + s);
			}
		}

		/// <summary>
		/// Subclasses compute the raw test for each hit kind, and the public wrappers apply
		/// Negation, so callers only ever see the negated result.
		/// </summary>
		public abstract class AbstractHitAnimationHitConditionEntry
		{
			public bool Negation;
			protected abstract bool IsTrueInternalMelee	 (Agent agent, Agent source, Common.Common.Bones bone, float angleBetweenAgents, int attackAngle, int damage);
			protected abstract bool IsTrueInternalRanged	(Agent agent, Common.Common.Bones bone, ProjectileData projectile, float angleBetweenAgents, int damage);
			protected abstract bool IsTrueInternalFall	  (Agent agent, int damage);

			public bool IsTrueMelee(Agent agent, Agent source, Common.Common.Bones bone, float angleBetweenAgents, int attackAngle, int damage)
			{
				// With Negation false the result is unchanged; with Negation true it is inverted,
				// so a raw true becomes false.
				return Negation ^ IsTrueInternalMelee(agent, source, bone, angleBetweenAgents, attackAngle, damage);
			}

			public bool IsTrueRanged(Agent agent, Common.Common.Bones bone, ProjectileData projectile, float angleBetweenAgents, int damage)
			{
				return Negation ^ IsTrueInternalRanged(agent, bone, projectile, angleBetweenAgents, damage);
			}

			public bool IsTrueFall(Agent agent, int damage)
			{
				return Negation ^ IsTrueInternalFall(agent, damage);
			}
		}

		public class BoneHitAnimationConditionEntry : AbstractHitAnimationHitConditionEntry
		{
			/// <summary>
			/// Matches when the hit bone is one of these. An empty array matches no bone unless the
			/// entry is negated.
			/// </summary>
			private Common.Common.Bones[] _bones;

			public BoneHitAnimationConditionEntry(Common.Common.Bones[] bone)
			{
				this._bones = bone;
			}

			protected override bool IsTrueInternalMelee(Agent agent, Agent source, Common.Common.Bones bone, float angleBetweenAgents, int attackAngle, int damage)
			{
				return _bones.Contains(bone);
			}

			protected override bool IsTrueInternalRanged(Agent agent, Common.Common.Bones bone, ProjectileData projectile, float angleBetweenAgents, int damage)
			{
				return _bones.Contains(bone);
			}

			protected override bool IsTrueInternalFall(Agent agent, int damage)
			{
				throw new NotImplementedException();
			}
		}

		public class AngleBetweenTargetAndSourceEntry : AbstractHitAnimationHitConditionEntry
		{
			private float _minValue, _maxValue;

			public AngleBetweenTargetAndSourceEntry(float minValue, float maxValue)
			{
				_minValue = minValue;
				_maxValue = maxValue;
			}

			protected override bool IsTrueInternalMelee(Agent agent, Agent source, Common.Common.Bones bone, float angleBetweenAgents, int attackAngle, int damage)
			{
				// The bounds are passed exactly as parsed, and the range test itself is done by
				// CombatHelper.BetweenAngles.
				return CombatHelper.BetweenAngles(angleBetweenAgents, _minValue, _maxValue);
			}

			protected override bool IsTrueInternalRanged(Agent agent, Common.Common.Bones bone, ProjectileData projectile, float angleBetweenAgents, int damage)
			{
				return CombatHelper.BetweenAngles(angleBetweenAgents, _minValue, _maxValue);
			}

			protected override bool IsTrueInternalFall(Agent agent, int damage)
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// The melee check tests the attack angle supplied by the caller. The ranged path has no
		/// attack angle, so it tests the angle between agents instead.
		/// </summary>
		public class AttackAngleEntry : AbstractHitAnimationHitConditionEntry
		{
			private float _minValue, _maxValue;

			public AttackAngleEntry(float minValue, float maxValue)
			{
				_minValue = minValue;
				_maxValue = maxValue;
			}

			protected override bool IsTrueInternalMelee(Agent agent, Agent source, Common.Common.Bones bone, float angleBetweenAgents, int attackAngle, int damage)
			{
				return CombatHelper.BetweenAngles(attackAngle, _minValue, _maxValue);
			}

			protected override bool IsTrueInternalRanged(Agent agent, Common.Common.Bones bone, ProjectileData projectile, float angleBetweenAgents, int damage)
			{
				return CombatHelper.BetweenAngles(angleBetweenAgents, _minValue, _maxValue);
			}

			protected override bool IsTrueInternalFall(Agent agent, int damage)
			{
				throw new NotImplementedException();
			}
		}

		public class OpponentWeaponTypeEntry : AbstractHitAnimationHitConditionEntry
		{
			private WeaponType[] _weaponTypes;

			public OpponentWeaponTypeEntry(WeaponType[] weaponTypes)
			{
				_weaponTypes = weaponTypes;
			}

			protected override bool IsTrueInternalMelee(Agent agent, Agent source, Common.Common.Bones bone, float angleBetweenAgents, int attackAngle, int damage)
			{
				// Reads the weapon type from the source's HumanAgentData, so this checks the
				// attacker's weapon, not the hit agent's.
				return _weaponTypes.Contains(source.Get<HumanAgentData>().WeaponType);
			}

			protected override bool IsTrueInternalRanged(Agent agent, Common.Common.Bones bone, ProjectileData projectile, float angleBetweenAgents, int damage)
			{
				throw new NotImplementedException();
			}

			protected override bool IsTrueInternalFall(Agent agent, int damage)
			{
				throw new NotImplementedException();
			}
		}

		public class ProjectileTypeEntry : AbstractHitAnimationHitConditionEntry
		{
			private ProjectileType _projectileType;

			public ProjectileTypeEntry(ProjectileType projectileType)
			{
				_projectileType = projectileType;
			}

			protected override bool IsTrueInternalMelee(Agent agent, Agent source, Common.Common.Bones bone, float angleBetweenAgents, int attackAngle, int damage)
			{
				throw new NotImplementedException();
			}

			protected override bool IsTrueInternalRanged(Agent agent, Common.Common.Bones bone, ProjectileData projectile, float angleBetweenAgents, int damage)
			{
				return projectile.Projectile.Type == _projectileType;
			}

			protected override bool IsTrueInternalFall(Agent agent, int damage)
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Serves melee, ranged and fall hits alike by comparing the hit's damage with the parsed
		/// threshold.
		/// </summary>
		public class DamageDealtEntry : AbstractHitAnimationHitConditionEntry
		{
			private int _damage;
			private CompareOperator _operator;

			public DamageDealtEntry(CompareOperator @operator, int damage)
			{
				_damage = damage;
				_operator = @operator;
			}

			protected override bool IsTrueInternalMelee(Agent agent, Agent source, Common.Common.Bones bone, float angleBetweenAgents, int attackAngle, int damage)
			{
				return CompareWith(damage);
			}

			protected override bool IsTrueInternalRanged(Agent agent, Common.Common.Bones bone, ProjectileData projectile, float angleBetweenAgents, int damage)
			{
				return CompareWith(damage);
			}

			protected override bool IsTrueInternalFall(Agent agent, int damage)
			{
				return CompareWith(damage);
			}

			/// <summary>
			/// The hit's damage is the left operand and the threshold is the right one. With
			/// threshold 50 and LowerOrEqual, 49 and 50 match and 51 does not.
			/// </summary>
			private bool CompareWith(int damage)
			{
				switch (_operator)
				{
					case CompareOperator.Equal:			return damage == _damage;
					case CompareOperator.Higher:	return damage > _damage;
					case CompareOperator.HigherOrEqual:	return damage >= _damage;
					case CompareOperator.Lower:		return damage < _damage;
					case CompareOperator.LowerOrEqual:	return damage <= _damage;
					// Reached only for a CompareOperator value outside the five handled here.
					default:						throw new ArgumentOutOfRangeException();
				}
			}
		}
	}
}
