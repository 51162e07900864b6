/*
 * Loads hit animation rules from hitAnimations.json and picks an agent action for a hurt or a
 * death caused by a melee hit, a projectile or a fall. The constructor fills the static bone
 * groups first, then parses six sections into rule lists keyed by weapon type. It then collects
 * the distinct actions into the static hurt and death lists and publishes itself as Instance. Each
 * lookup tries the rules listed under the hit agent's combat type in file order, and falls back to
 * the Default list when none of them match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using BelroTo.Common.Common;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
	class HitAnimations
	{
		public static HitAnimations Instance;
		/// <summary>
		/// Must be filled before any rule is parsed, because "boneGroup" conditions look names up
		/// here during parsing.
		/// </summary>
		public static Dictionary<string, Common.Common.Bones[]> BonesGroups;

		public static List<AgentAction> HurtAnimations;
		public static List<AgentAction> DeathAnimations;

		/// <summary>
		/// Keys are the WeaponType names used as property names in each section. Each list keeps
		/// the JSON order, and that order is the priority order of the lookups.
		/// </summary>
		private Dictionary<WeaponType, List<HitAnimationRule>> HurtMeleeAnimations;
		private Dictionary<WeaponType, List<HitAnimationRule>> HurtRangedAnimations;
		private Dictionary<WeaponType, List<HitAnimationRule>> HurtFallAnimations;
		private Dictionary<WeaponType, List<HitAnimationRule>> DeathMeleeAnimations;
		private Dictionary<WeaponType, List<HitAnimationRule>> DeathRangedAnimations;
		private Dictionary<WeaponType, List<HitAnimationRule>> DeathFallAnimations;

		public HitAnimations()
		{
			// JObject keeps property order when parsing, so rules are tried in the order they are
			// written in the file.
			var tokens = JObject.Parse(File.ReadAllText(BelroTo.GetDataPath("hitAnimations.json")));
			BonesGroups = tokens["BoneGroup"].ToDictionary(
				token => ((JProperty) token).Name, 
				token => ((JProperty) token).Value.Select(jToken => (Common.Common.Bones) Enum.Parse(typeof (Common.Common.Bones), jToken.ToString())).ToArray());
			// These reads must stay after BonesGroups is assigned. Otherwise, on first
			// construction, boneGroup conditions would look names up in a null dictionary.
			HurtMeleeAnimations = ReadAnimationsFromToken(tokens["HurtMelee"]);
			HurtRangedAnimations = ReadAnimationsFromToken(tokens["HurtRanged"]);
			HurtFallAnimations = ReadAnimationsFromToken(tokens["HurtFall"]);
			DeathMeleeAnimations = ReadAnimationsFromToken(tokens["DeathMelee"]);
			DeathRangedAnimations = ReadAnimationsFromToken(tokens["DeathRanged"]);
			DeathFallAnimations = ReadAnimationsFromToken(tokens["DeathFall"]);
			HurtAnimations = new List<AgentAction>();
			FillAnimationListFrom(HurtAnimations, HurtMeleeAnimations);
			FillAnimationListFrom(HurtAnimations, HurtRangedAnimations);
			FillAnimationListFrom(HurtAnimations, HurtFallAnimations);
			DeathAnimations = new List<AgentAction>();
			FillAnimationListFrom(DeathAnimations, DeathMeleeAnimations);
			FillAnimationListFrom(DeathAnimations, DeathRangedAnimations);
			FillAnimationListFrom(DeathAnimations, DeathFallAnimations);
			// Set last, so Instance is assigned only after every section has parsed. A parse
			// exception leaves it unchanged.
			Instance = this;
		}

		/// <summary>
		/// Each property name must be a WeaponType member, and Enum.Parse throws for an unknown
		/// name. Each value is an array of condition-to-action properties.
		/// </summary>
		private Dictionary<WeaponType, List<HitAnimationRule>> ReadAnimationsFromToken(JToken token)
		{
			return token.ToDictionary(
				jToken => (WeaponType) Enum.Parse(typeof (WeaponType), ((JProperty) jToken).Name),
				jToken => ((JProperty) jToken).Value.Select(HitAnimationRule.FromJToken).ToList());
		}

		public AgentAction GetMeleeHurtAnimation(Agent agent, Agent source, Common.Common.Bones bone, int attackAngle, int damage)
		{
			return GetMeleeHitAnimation(HurtMeleeAnimations, agent, source, bone, attackAngle, damage);
		}

		public AgentAction GetRangedHurtAnimation(Agent agent, Common.Common.Bones bone, ProjectileData projectile, int damage)
		{
			return GetRangedHitAnimation(HurtRangedAnimations, agent, bone, projectile, damage);
		}

		public AgentAction GetFallHurtAnimation(Agent agent, int damage)
		{
			return GetFallHitAnimation(HurtFallAnimations, agent, damage);
		}

		public AgentAction GetMeleeDeathAnimation(Agent agent, Agent source, Common.Common.Bones bone, int attackAngle, int damage)
		{
			return GetMeleeHitAnimation(DeathMeleeAnimations, agent, source, bone, attackAngle, damage);
		}

		public AgentAction GetRangedDeathAnimation(Agent agent, Common.Common.Bones bone, ProjectileData projectile, int damage)
		{
			return GetRangedHitAnimation(DeathRangedAnimations, agent, bone, projectile, damage);
		}

		/// <summary>
		/// Damage defaults to 100, so a rule "damage &gt;= 50" matches when the caller gives no
		/// damage.
		/// </summary>
		public AgentAction GetFallDeathAnimation(Agent agent, int damage = 100)
		{
			return GetFallHitAnimation(DeathFallAnimations, agent, damage);
		}

		/// <summary>
		/// The list is chosen by the hit agent's combat type, not the attacker's. The angle is
		/// measured between the agent's facing and the direction toward the source.
		/// </summary>
		AgentAction GetMeleeHitAnimation(Dictionary<WeaponType, List<HitAnimationRule>> animations, Agent agent, Agent source, Common.Common.Bones bone, int attackAngle, int damage)
		{
		    WeaponType combatType = agent.Get<HumanAgentData>().Combat.CombatType;
            float angle = GeomHelper.GetAngleDifferenceInDegrees(agent.Position.Forward, (source.Position.Translation - agent.Position.Translation).Normalize());
			if (animations.TryGetValue(combatType, out var pairs))
			{
				var rule = pairs.FirstOrDefault(candidate => candidate.Condition.IsTrueMelee(agent, source, bone, angle, attackAngle, damage));
				if (rule != null)
					return rule.Result;
			}
			// Used when the combat type has no list or none of its rules match; the first matching
			// Default rule then wins. First throws InvalidOperationException if no Default rule
			// matches, and the indexer throws KeyNotFoundException if the section has no Default
			// key.
			return animations[WeaponType.Default].First(rule => rule.Condition.IsTrueMelee(agent, source, bone, angle, attackAngle, damage)).Result;
		}

		AgentAction GetRangedHitAnimation(Dictionary<WeaponType, List<HitAnimationRule>> animations, Agent agent, Common.Common.Bones bone, ProjectileData projectile, int damage)
		{
            WeaponType combatType = agent.Get<HumanAgentData>().Combat.CombatType;
            // The angle is measured toward the projectile's fired position rather than toward an
            // attacking agent.
            float angle = GeomHelper.GetAngleDifferenceInDegrees(agent.Position.Forward, (projectile.FiredPosition - agent.Position.Translation).Normalize());
            if (animations.TryGetValue(combatType, out var pairs))
            {
                var rule = pairs.FirstOrDefault(candidate => candidate.Condition.IsTrueRanged(agent, bone, projectile, angle, damage));
                if (rule != null)
                    return rule.Result;
            }
            return animations[WeaponType.Default].First(rule => rule.Condition.IsTrueRanged(agent, bone, projectile, angle, damage)).Result;
        }

		AgentAction GetFallHitAnimation(Dictionary<WeaponType, List<HitAnimationRule>> animations, Agent agent, int damage)
		{
			var combatType = agent.Get<HumanAgentData>().Combat.CombatType;
			if (animations.TryGetValue(combatType, out var pairs))
			{
                var rule = pairs.FirstOrDefault(candidate => candidate.Condition.IsTrueFall(agent, damage));
				if (rule != null)
					return rule.Result;
			}
            return animations[WeaponType.Default].First(rule => rule.Condition.IsTrueFall(agent, damage)).Result;
        }

		/// <summary>
		/// Adds each rule's action only if Contains does not already find it, so each shared list
		/// holds distinct actions in the order they are first seen.
		/// </summary>
		void FillAnimationListFrom(List<AgentAction> animlist, Dictionary<WeaponType, List<HitAnimationRule>> dict)
		{
			foreach (var rules in dict.Values)
			{
				foreach (var rule in rules)
				{
					if (!animlist.Contains(rule.Result))
						animlist.Add(rule.Result);
				}
			}
		}
	}
}
