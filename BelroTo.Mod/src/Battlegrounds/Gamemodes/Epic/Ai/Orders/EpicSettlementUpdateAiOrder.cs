/*
 * Has a character work through a settlement's unfinished construction sites. The first Update
 * gathers the pending sites and keeps them in a list. FindProp then picks a site the character can
 * build, or sends the character to a container waypoint to fetch missing tools and resources. Once
 * the character is within 5 units of the site, StartInteraction hands it a site-update task and
 * drops that site from the list. The flags ResourcesIsEnough and MovingToContainer carry the fetch
 * state from one Update to the next. When the list is empty, control passes to the character's
 * next order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Tasks;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction.WallTool;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Server;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.InputEntries;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Orders
{
	internal class EpicSettlementUpdateAiOrder : AbstractEpicAiOrder
	{
		public EpicSettlementUpdateAiOrder()
		{
		}

		/// <summary>
		/// Filled as an out result of the converter call in CanStartBuilding, and handed to the
		/// get-from-container task.
		/// </summary>
		private List<ResourceInputEntry> _insufficientResources = new List<ResourceInputEntry>();
		/// <summary>
		/// Tools the character lacks for the site checked last, handed to the get-from-container
		/// task.
		/// </summary>
		private List<ItemInputEntry> _requiredTools = new List<ItemInputEntry>();

		/// <summary>
		/// Pending sites, gathered once. An entry is removed when work on it starts, or when the
		/// container cannot supply it.
		/// </summary>
		private List<PropGridCellObject> _constructions = new List<PropGridCellObject>();

		private PropGridCellObject? _prop; //prop to construct
		/// <summary>
		/// Makes sure the site list is built only on the first Update.
		/// </summary>
		private bool _taskInitialized;
		public EpicSettlement Settlement { get; set; } = null!;
		public EpicWaypoint? ContainerWaypoint { get; set; }
		public bool HasContainerWaypoint { get; set; }
		/// <summary>
		/// Set true at the start of FindProp and false when the chosen site needs a trip to the
		/// container. While it is false and a waypoint is set, every Update retries GetToContainer.
		/// </summary>
		public bool ResourcesIsEnough { get; set; }
		public bool MovingToContainer { get; set; }

		public override EpicAiOrderType Type => EpicAiOrderType.SettlementUpdate;

		public override AbstractOrderDto MapDto()
		{
			return new SettlementUpdateOrderDto()
			{
				ContainerWaypointId = ContainerWaypoint?.Id ?? -1,
				SettlementId = Settlement!.Id
			};
		}

		public override void NetmsgPut(Message message)
		{
			message.PutLong(Settlement!.Id);
			// The flag is worked out from the waypoint itself, so the bool written always matches
			// whether a waypoint id follows.
			HasContainerWaypoint = ContainerWaypoint != null;
			message.PutBool(HasContainerWaypoint);
			if (HasContainerWaypoint)
			{
				message.PutInt(ContainerWaypoint!.Id);
			}
		}

		public override void FromNetmsg(Message message, Player sender)
		{
			var battleSidePlayer = EpicPlayer.ForEnginePlayer(sender)!;
			Settlement = EpicServerController.Self.Settlements[message.TakeLong()];
			HasContainerWaypoint = message.TakeBool();
			if (!HasContainerWaypoint)
			{
				return;
			}

			var containerWaypointId = message.TakeInt();
			// The waypoint is looked up among the sending player's own waypoints. First throws if
			// no id matches.
			ContainerWaypoint =
				battleSidePlayer!.Waypoints.First(wp => wp.Id == containerWaypointId);
		}

		public override bool IsSame(AbstractEpicAiOrder order)
		{
			// Settlement and waypoint are compared by reference.
			return order is EpicSettlementUpdateAiOrder ao && ContainerWaypoint == ao.ContainerWaypoint && Settlement == ao.Settlement;
		}

		public override void StartWorkingOn(EpicCharacter character)
		{
			// The first Update also builds the site list.
			Update(character);
		}

		/// <summary>
		/// Returns true only when the prop is a construction site and the character holds a match
		/// for every tool of the current stage. The converter must also report the resources
		/// complete. It overwrites _insufficientResources as a side effect.
		/// </summary>
		private bool CanStartBuilding(PropGridCellObject? prop, EpicCharacter character,
			out List<EpicResource> resList, out List<ItemInputEntry> requiredTools)
		{
			resList = new List<EpicResource>();
			requiredTools = new List<ItemInputEntry>();
			var siteProp = prop?.Prop as ConstructionSiteProp;
			if (siteProp == null)
			{
				Game.Message("Prop have no construction site!");
				return false;
			}

			var stage = siteProp.BuildingAction.Stages[siteProp.Stage];
			var requiredResources = stage.Resources;
			var toolsInEntries = stage.Tools;
			var toolsIsEnough =
				toolsInEntries.All(entry => character.ContainedItems.Any(entry.Matches));
			// Keeps the tool entries that no held item matches. For entries A and B, where the
			// character's items match only A, the result is [B].
			requiredTools = toolsInEntries.Where(tool =>
					character.ContainedItems.All(item => !tool.Matches(item)))
				.ToList();
			var containerResources = siteProp.Container!.Resources.ToList();
			resList = Converters.GetResourcesForConstruction(requiredResources, containerResources,
				character.ContainedResources.ToList(), out var isFinished, out _insufficientResources);
			return toolsIsEnough && isFinished;
		}


		public override void Update(EpicCharacter character)
		{
			if (!_taskInitialized)
			{
				_taskInitialized = true;
				// Takes construction-site props on the Buildings grid from every tile the
				// settlement owns, filtered again by ownership.
				_constructions.AddRange(Settlement.Ownership.AffectedTiles().SelectMany(tile =>
						GridHelper.PropGrids[(int)PropGridType.Buildings].Tiles[tile.TileId].Props.Where(
							o =>
								OwnershipGrid.IsInOwnership(o, Settlement.Ownership) &&
								o.PropType == PropType.ConstructionSite))
					.ToList()); //settlement's constructions to do

				if (Settlement.WallDraft?.Segments != null)
				{
					// Wall segments add every prop object that has a Prop, without checking its
					// type.
					_constructions.AddRange(Settlement.WallDraft?.Segments.Values.SelectMany(r => r.Props.Select(a => a.PropObject)
						.Where(prop => prop.Prop != null)).ToList()!); //walls constructions
				}
				Game.Message("construction to build " + _constructions.Count);
			}


			if (_constructions.Count == 0)
			{
				Game.Message("Nothing to buid!");
				character.AiSettings.ExecuteNextOrder(character);
				return;
			}

			if (_prop == null)
			{

				FindProp(character);
			}

			if (!ResourcesIsEnough && ContainerWaypoint != null)
			{
				GetToContainer(character);
			}

			// While a move task toward the site is running, the build starts once the character is
			// within 5 units of it.
			if (character.CurrentAiTask != null && character.CurrentAiTask.Type == EpicAiTaskType.MoveToPoint &&
			    _prop != null && !MovingToContainer)
			{
				if (GeomHelper.GetDistance(character.PositionOrigin, _prop.GetGlobalPosition().Translation, false) < 5.0f)
				{
					StartInteraction(character);
				}
			}
			else if (!MovingToContainer && ResourcesIsEnough)
			{
				// Reached when no trip to the container is under way and the resources were judged
				// enough.
				if (IsFinished(character))
				{
					character.AiSettings.ExecuteNextOrder(character);
				}
				else
				{
					StartNewConstruction(character);

				}
			}
		}

		private void FindProp(EpicCharacter character)
		{
			var missingResources = new List<EpicResource>();
			ResourcesIsEnough = true;
			// Scans sites in order. The first one that can be built is taken. If no waypoint is
			// set, the first site is taken regardless.
			for (var index = 0; index < _constructions.Count; index++)
			{
				var construction = _constructions[index];
				if (CanStartBuilding(construction, character, out missingResources, out _requiredTools) ||
				    ContainerWaypoint == null)
				{
					_prop = construction;
					return;
				}

				// A site is dropped when the waypoint does not point at a container prop. Then
				// index-- means the next site, which shifts into the same slot, is not skipped.
				if (!((ContainerWaypoint.PropId == null ? null : GridHelper.GetProp(ContainerWaypoint.PropId)?.Prop) is EpicContainerProp container))
				{
					_constructions.RemoveAt(index--);
					continue;
				}

				var siteContainerResources = container.Container.Resources.ToList();
				// Keeps the site only if, for every entry in the resource list from
				// CanStartBuilding, some container resource can be used in its place.
				if (!missingResources
					.All(res =>
						siteContainerResources.Any(containerRes => containerRes.CanBeUsedAs(res))))
				{
					_constructions.RemoveAt(index--);
					continue; //skip this site
				}

				ResourcesIsEnough = false;
				GetToContainer(character);
				_prop = construction;
				return;
			}
		}

		private void GetToContainer(EpicCharacter character)
		{
			// Within 5 units of the container's 2D outline, the character starts fetching unless
			// it is already doing so. Otherwise a single move task is issued, and
			// MovingToContainer stops it being issued again.
			if (character.CurrentAiTask?.Type != EpicAiTaskType.GetFromContainer && GeomHelper.DistanceFromPointToPolygon2D(character.PositionOrigin,
				PropsHelper.GetPropBox(
					GridHelper.GetProp(ContainerWaypoint!.PropId)!.Blueprint,
					GridHelper.GetProp(ContainerWaypoint!.PropId)!.Transform)) < 5.0f)
			{
				character.CurrentAiTask = new EpicGetFromContainerAiTask
				{
					Prop = GridHelper.GetProp(ContainerWaypoint!.PropId),
					Items = _requiredTools,
					Resources = _insufficientResources
				};
				character.CurrentAiTask.UpdateServer(character);
			}
			else if(!MovingToContainer)
			{
				MovingToContainer = true;
				character.CurrentAiTask =
					new EpicMoveToPointAiTask
					{
						Destination = GridHelper.GetProp(ContainerWaypoint!.PropId)!.Transform.Translation
					};
			}
		}

		/// <summary>
		/// Builds if within 5 units of the chosen site, otherwise walks to it. With no site chosen,
		/// the character moves on to its next order.
		/// </summary>
		private void StartNewConstruction(EpicCharacter character)
		{
			if (_prop != null)
			{
				if (GeomHelper.GetDistance(character.PositionOrigin, _prop.GetGlobalPosition().Translation, false) < 5.0f)
				{
					StartInteraction(character);
				}
				else
				{
					character.CurrentAiTask = new EpicMoveToPointAiTask
					{
						Destination = _prop.Position!.GlobalOrigin
					};
				}
			}
			else
			{
				Game.Message("Couldnt find appropriate prop");
				character.AiSettings.ExecuteNextOrder(character);
			}


		}

		private void StartInteraction(EpicCharacter character)
		{
			character.CurrentAiTask = new EpicConstructionSiteUpdateAiTask {Prop = _prop};
			// The site is removed before _prop is cleared, so FindProp cannot pick it again.
			// Removing the last site makes IsFinished true.
			_constructions.Remove(_prop);
			_prop = null;
			character.CurrentAiTask.UpdateServer(character);
		}

		public override bool IsFinished(EpicCharacter character)
		{
			// Only the remaining site list decides completion. The fetch flags play no part.
			return _constructions.Count == 0;
		}
	}
}
