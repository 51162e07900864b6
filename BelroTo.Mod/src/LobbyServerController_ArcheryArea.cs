/*
 * Finds the archery marker and its nearby targets in the world, then listens to combat shot
 * events. A player inside the area who hits a target while not in a challenge starts an
 * ArcheryTrainingEvent. Each later shot by that player goes to their event as a hit or a miss.
 * Hitting an agent, terrain, or any entity other than the current target counts as a miss.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
	public class LobbyServerController_ArcheryArea
	{
		private static string ARCHERY_TARGET_NAME = "ranged_target";
		private static string ARCHERY_AREA_MARKER = "archery_training_marker";

		public List<ArcheryTrainingEvent> ActiveEvents = new List<ArcheryTrainingEvent>();
		
		private Random _random;
		private Prop _archeryTrainingMarker;
		private List<Prop> _archeryTargets;
		private Vector3 _archeryAreaCenter;
		private const float ARCHERY_AREA_RANGE = 20.0f;

		public LobbyServerController_ArcheryArea()
		{
			_random = new Random();
			// A prop qualifies when its name contains the marker name.
			_archeryTrainingMarker = World.Props.FirstOrDefault(prop => prop.Name().Contains(ARCHERY_AREA_MARKER));
			// Without a marker the constructor stops here: no combat events are subscribed, so no
			// challenge can start, and _archeryTargets stays null.
			if (_archeryTrainingMarker == null)
				return;

			_archeryAreaCenter = _archeryTrainingMarker.Position.Translation;
			// Only targets within 20 units of the marker count; same substring match as
			// for the marker.
			_archeryTargets = World.Props.Where(prop => prop.Name().Contains(ARCHERY_TARGET_NAME) && IsInRange(prop.Position.Translation)).ToList();
			
			BelroTo.Game.LogicCombat.CombatEvents.AgentShotEntity += AgentShotEntity;
			BelroTo.Game.LogicCombat.CombatEvents.AgentShotAgent += AgentShotAgent;
			// A terrain hit is treated as a miss.
			BelroTo.Game.LogicCombat.CombatEvents.AgentShotTerrain += AgentMissedTarget;
		}

		public Prop GetRandomTarget(Entity excluded = null)
		{
			List<Prop> validTargets;
			if (excluded == null)
			{
				validTargets = _archeryTargets.ToList();
			}
			else
			{
				validTargets = _archeryTargets.Where(t => t.Entity != excluded).ToList();
			}
			// When the excluded target is the only one, it is chosen again.
			if (validTargets.Count == 0)
				validTargets = _archeryTargets.ToList();
			// Random.Next(count) returns 0 to count-1; with four targets and one excluded, one of
			// the other three is picked.
			return validTargets[_random.Next(validTargets.Count)];
		}

		private void AgentShotAgent(Agent agent, Agent victim)
		{
			// The victim is ignored, so hitting any agent counts as a miss.
			if (agent.Player == null)
				return;
			
			AgentMissedTarget(agent);
		}
		
		private void AgentMissedTarget(Agent agent)
		{
			if (agent.Player == null)
				return;

			// An agent is matched to an event through its participant's agent, and the first match
			// is used.
			if (ActiveEvents.Any(a_event => a_event.Participant.Agent == agent))
				ActiveEvents.FirstOrDefault(a_event => a_event.Participant.Agent == agent).OnTargetMissed();
		}

		private void AgentShotEntity(Agent agent, Entity entity)
		{
			if (agent.Player == null)
				return;
			
			if (ActiveEvents.Any(a_event => a_event.Participant.Agent == agent))
			{	
				var archeryTrainingEvent = ActiveEvents.FirstOrDefault(a_event => a_event.Participant.Agent == agent);
				if (entity == archeryTrainingEvent.CurrentTarget.Entity)
					archeryTrainingEvent.OnTargetHit();
				else
				{
					archeryTrainingEvent.OnTargetMissed();
				}

				return;
			}

			// An event starts only from a hit on a registered target while the shooter stands in
			// range. That opening hit is not counted, since the counters start at zero.
			if (_archeryTargets.Any(a => a.Entity == entity) && IsInRange(agent.Entity.Position.Translation))
			{
				var playerArcheryEvent = new ArcheryTrainingEvent(agent.Player, entity);
				ActiveEvents.Add(playerArcheryEvent);
			}		
		}

		public bool IsInRange(Vector3 position)
		{
			// Squared lengths are compared to avoid a square root. An offset of (12, 16, 0) has a
			// squared length of 400, which is not below 20 × 20 = 400, so that point is out of
			// range.
			return (position - _archeryAreaCenter).LengthSqr() < ARCHERY_AREA_RANGE * ARCHERY_AREA_RANGE;
		}
	}
}
