/*
 * Builds an attack move template from one JSON entry. The base ReadJson fills the fields shared by
 * all moves, then FromJToken adds the attack-specific parts: the parried, ready, release, return
 * and impact actions, the per-movement animation dictionaries, the three release peak points, the
 * attack type and the impact rules. MainCombatAttackStance later copies these values out of
 * MainCombatSystem.AttackMoves, so a template must be fully read before any stance refers to it.
 */
using Newtonsoft.Json.Linq;
using BelroTo.Sdk.Internals;
using System.Collections.Generic;
using System.Linq;
using static BelroTo.Mod.WeaponData;

namespace BelroTo.Mod
{
    internal class MainCombatAttackMoveTemplate : MainCombatMoveTemplate
    {
        /// <summary>
        /// These key names are public so the JSON key for each movement-specific dictionary is
        /// spelled in one place.
        /// </summary>
        public const string ReadyLBAnimToken = "ReadyLBAnimation";
        public const string ReleaseLBAnimToken = "ReleaseLBAnimation";
        public const string ReturnLBAnimToken = "ReturnLBAnimation";

        public int AttackAngle;
        public float AnimationPeakStart;
        public float AnimationPeakMiddle;
        public float AnimationPeakEnd;
        public float ReturnSkipPoint;

        public AgentAction ReadyAction;
        public AgentAction ReleaseAction;
        public AgentAction ReturnAction;
        public AgentAction ImpactAction;

        public Dictionary<MovementAction, AgentAction> ReadyLBAnimation;
        public Dictionary<MovementAction, AgentAction> ReleaseLBAnimation;
        public Dictionary<MovementAction, AgentAction> ReturnLBAnimation;

        public List<ImpactOnHitRule> ImpactRules;

        public WeaponAttackType AttackType;

        public static MainCombatAttackMoveTemplate FromJToken(JToken token)
        {
            var atk = new MainCombatAttackMoveTemplate();
            // The shared move fields are read first; the attack keys below are written afterwards
            // and override anything the base reader set for the same field.
            atk.ReadJson(token);

            // AttackAngle, Parried, Ready, Release, Return, Impact and AttackType are required: a
            // missing key makes the indexer return null, and the cast or ToString then throws.
            atk.AttackAngle = (int)token["AttackAngle"];
            atk.ParriedAction = GetAgentAction(token["Parried"].ToString());

            atk.ReadyAction = GetAgentAction(token["Ready"].ToString());
            atk.ReleaseAction = GetAgentAction(token["Release"].ToString());
            atk.ReturnAction = GetAgentAction(token["Return"].ToString());
            atk.ImpactAction = GetAgentAction(token["Impact"].ToString());

            atk.ReadyLBAnimation = ReadMovementSpecificActions(token[ReadyLBAnimToken]);
            atk.ReleaseLBAnimation = ReadMovementSpecificActions(token[ReleaseLBAnimToken]);
            atk.ReturnLBAnimation = ReadMovementSpecificActions(token[ReturnLBAnimToken]);

            // The peak points come from the release animation's "ssStart", "ssMiddle" and "ssEnd"
            // metadata, parsed with the invariant culture so "0.25" reads as 0.25 on every locale,
            // then converted by GetPercentageOfAction against the release action; each call passes
            // its own fixed third argument.
            atk.AnimationPeakStart = GetPercentageOfAction(atk.ReleaseAction, float.Parse(atk.ReleaseAction.GetMetadata("ssStart"), System.Globalization.CultureInfo.InvariantCulture), 0f);
            atk.AnimationPeakMiddle = GetPercentageOfAction(atk.ReleaseAction, float.Parse(atk.ReleaseAction.GetMetadata("ssMiddle"), System.Globalization.CultureInfo.InvariantCulture), 0.0083333f);
            atk.AnimationPeakEnd = GetPercentageOfAction(atk.ReleaseAction, float.Parse(atk.ReleaseAction.GetMetadata("ssEnd"), System.Globalization.CultureInfo.InvariantCulture), 0.0166666f);

            // Enum.Parse matches the JSON text against WeaponAttackType member names and throws
            // when no member has that name.
            atk.AttackType = (WeaponAttackType)System.Enum.Parse(typeof(WeaponAttackType), token["AttackType"].ToString());

            // ImpactOnHit is optional: when the key is absent the null-conditional yields null and
            // an empty list is used, so ImpactRules is never null.
            atk.ImpactRules = token["ImpactOnHit"]?.Select(ImpactOnHitRule.FromJToken).ToList() ?? new List<ImpactOnHitRule>();
            return atk;
        }
    }
}
