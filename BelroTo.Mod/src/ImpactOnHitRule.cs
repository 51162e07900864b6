/*
 * Pairs a parsed hit condition with an agent action, built from one JSON property whose name is
 * the condition text and whose value names the action. Each distinct action from all parsed rules
 * is collected in a shared static list.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Melee;

namespace BelroTo.Mod
{
    internal class ImpactOnHitRule
    {
        public static List<AgentAction> Actions = new List<AgentAction>();

        public ImpactOnHitCondition Condition;
        public AgentAction Action;

        public bool IsTrue(DealtDamageHitResult result)
        {
            return Condition.IsTrue(result);
        }

        public static ImpactOnHitRule FromJToken(JToken token)
        {
            // The token must be a JProperty, and any other token type makes this cast throw.
            var property = (JProperty) token;

            var rule = new ImpactOnHitRule();
            rule.Condition = ImpactOnHitCondition.ParseString(property.Name);
            rule.Action = WeaponData.GetAgentAction(property.Value.ToString());
            if (!Actions.Contains(rule.Action))
                Actions.Add(rule.Action);

            return rule;
        }
    }
}
