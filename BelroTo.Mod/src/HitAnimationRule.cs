/*
 * Turns one JSON property into a rule: the property name is parsed as the condition and the
 * property value names the resulting agent action.
 */
using Newtonsoft.Json.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
	class HitAnimationRule
	{
		public HitAnimationCondition Condition;
		public AgentAction Result;

		public static HitAnimationRule FromJToken(JToken token)
		{
			var prop = (JProperty) token;
			return new HitAnimationRule
			{
				Condition = HitAnimationCondition.FromString(prop.Name),
				Result = WeaponData.GetAgentAction(prop.Value.ToString()),
			};
		}
	}
}
