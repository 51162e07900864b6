/*
 * Bot combat helpers that read the bot's and its target's combat data through the bot owner. One
 * method picks a randomized block angle that mirrors the target's intended attack angle. The other
 * reports whether the bot's own stance angle falls inside the arc the target is currently blocking
 * or parrying.
 */
using System;

using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

using BelroTo.Common.Battlegrounds;
using BelroTo.Common.Battlegrounds.Dto;


namespace BelroTo.Mod
{
	internal class BotStateCombat : BotState
	{
		protected int GetRandomAngleToBlockAttack(Bot botOwner)
		{
			// A higher DifficultyLevel narrows the spread: at 60 this is 120, so each draw below
			// lands in -60..59.
			int randomNumberToGet = 180 - botOwner.DifficultyLevel;
			// The intended angle is mirrored (360 minus it), and three offsets are added so the
			// sum clusters near zero; e.g. intended 90 with offsets 10, -20 and 5 gives (270 - 5)
			// % 360 = 265.
			var finalAngle = (360 - botOwner.TargetHumanAgentData.Combat.IntendedAngle + (Bot.Random.Next(randomNumberToGet) - (randomNumberToGet / 2)) + (Bot.Random.Next(randomNumberToGet) - (randomNumberToGet / 2)) + (Bot.Random.Next(randomNumberToGet) - (randomNumberToGet / 2))) % 360;

			return finalAngle;
		}
		protected bool IsTargetBlockingProperly(Bot botOwner)
		{
			// `as` yields null when the combat data is not MainAgentCombat, and the method then
			// falls through to false.
			MainAgentCombat ourCombatData = botOwner.HumanAgentData.Combat.SpecificCombat as MainAgentCombat;
			MainAgentCombat targetCombatData = botOwner.TargetHumanAgentData.Combat.SpecificCombat as MainAgentCombat;
			
			if(targetCombatData != null && ourCombatData != null)
			{
				// The target's arc is checked only while the bot itself is ready to attack,
				// blocking or holding a stance.
				if(botOwner.HumanAgentData.Combat.Action == CombatAction.AttackReady || botOwner.HumanAgentData.Combat.Action == CombatAction.Block || botOwner.HumanAgentData.Combat.Action == CombatAction.StanceHold)
				{
					if(botOwner.TargetHumanAgentData.Combat.Action == CombatAction.StanceHold || botOwner.TargetHumanAgentData.Combat.Action == CombatAction.Block)
					{
						MainCombatStance targetsStance = targetCombatData.Stance;
						// The bot's input angle is mirrored into the target's frame before the arc
						// test.
						return CombatHelper.BetweenAngles(360 - ourCombatData.Stance.InputAngle, targetsStance.BlockStart, targetsStance.BlockEnd);
					}
					else if(botOwner.TargetHumanAgentData.Combat.Action == CombatAction.StanceSwitch)
					{
						// While the target switches stance, the arc of the stance it is switching
						// to is used.
						MainCombatStance targetsStance = targetCombatData.NextStance;
						return CombatHelper.BetweenAngles(360 - ourCombatData.Stance.InputAngle, targetsStance.BlockStart, targetsStance.BlockEnd);
					}
					else if (botOwner.TargetHumanAgentData.Combat.Action == CombatAction.Parry)
					{
						MainCombatParry targetsParry = targetCombatData.Parry;
						return CombatHelper.BetweenAngles(360 - ourCombatData.Stance.InputAngle, targetsParry.ParryStart, targetsParry.ParryEnd);
					}
				}
			}

			// Reached for any other combination of actions, or when either side lacks
			// MainAgentCombat data.
			return false;
		}
	}
}
