/*
 * Loads movement rules from movementRules.json and picks the next MovementAction for an agent on
 * each call to GetNewMovementAction. There are three rule groups: keep-state conditions that let
 * the current action continue, rules specific to the current action, and general rules tried for
 * every action. The constructor publishes itself through the static Instance only after all three
 * groups have parsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelroTo.Common;

namespace BelroTo.Mod
{
	internal class MovementRule
	{
		public MovementCondition Condition;
		public MovementAction Result;
		/// <summary>
		/// Expects an object with a Condition string in MovementCondition.FromString syntax and a
		/// Result holding a MovementAction name.
		/// </summary>
		public static MovementRule FromJToken(JToken token)
		{
			return new MovementRule()
			{
				Condition = MovementCondition.FromString(token["Condition"].ToString()),
				Result = (MovementAction) Enum.Parse(typeof(MovementAction), token["Result"].ToString())
			};
		}
	}
	internal class MovementRules
	{
        public static MovementRules Instance;

		public List<MovementRule> GeneralRules;
		public Dictionary<MovementAction, List<MovementCondition>> KeepStateRules;
		public Dictionary<MovementAction, List<MovementRule>> SpecificStateRules;

		public MovementRules()
		{
			var mask = JObject.Parse(System.IO.File.ReadAllText(BelroTo.GetDataPath("movementRules.json")));
			GeneralRules = mask["GeneralRules"].Select(MovementRule.FromJToken).ToList();
			// Maps an action name to a list of condition strings; if any one of them holds, that
			// action is kept.
			var dictionary = mask["KeepStateRules"].ToObject<Dictionary<MovementAction, List<string>>>();
			KeepStateRules = dictionary.ToDictionary(pair => pair.Key, pair => pair.Value.Select(MovementCondition.FromString).ToList());
			// SpecificStateRules is a JSON object whose property names are actions and whose
			// values are arrays of rule objects.
			SpecificStateRules = mask["SpecificStateRules"].ToDictionary(token => (MovementAction) Enum.Parse(typeof (MovementAction), ((JProperty)token).Name),
			token => ((JProperty) token).Value.Select(MovementRule.FromJToken).ToList());
            // Assigned last, so an exception while parsing leaves any earlier Instance in place.
            Instance = this;
        }

		/// <summary>
		/// Keep-state conditions are checked first, then the specific rules for currentAction in
		/// list order, then the general rules in list order. The first match is returned. If
		/// nothing matches, it throws, so every state the agent can be in has to be covered by some
		/// rule.
		/// </summary>
		public MovementAction GetNewMovementAction(Agent agent, float speed, float turnAngle, float movementDir, MovementAction currentAction)
		{
			List<MovementCondition> keepStateRules;
			if (KeepStateRules.TryGetValue(currentAction, out keepStateRules) &&
				keepStateRules.Any(condition => condition.IsTrue(agent, speed, turnAngle, movementDir, currentAction)))
			{
				return currentAction;
			}
			List<MovementRule> specificStateRules;
			if (SpecificStateRules.TryGetValue(currentAction, out specificStateRules))
			{
				foreach (var specificStateRule in specificStateRules)
				{
					if (specificStateRule.Condition.IsTrue(agent, speed, turnAngle, movementDir, currentAction))
						return specificStateRule.Result;
				}
			}
			foreach (var generalRule in GeneralRules)
			{
				if (generalRule.Condition.IsTrue(agent, speed, turnAngle, movementDir, currentAction))
					return generalRule.Result;
			}
			throw new Exception("Didn't find appropriate movement rule, speed:" + speed + ", turnAngle: " + turnAngle + ", movementDit: " + movementDir + ", currentAction: " + currentAction);
        }
	}
}
