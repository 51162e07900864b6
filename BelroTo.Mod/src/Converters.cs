/*
 * Converts between resource input entries and epic resources, and between capture point entities
 * and their client info records. The resource helpers form a chain: GetResourcesForConstruction
 * subtracts what a construction already holds from its requirement, then ResourcesFromContents
 * takes matching stacks from the available contents and reports any shortfall per type id.
 * TypeToAmount sums entry lists into the type-id-to-amount dictionaries that ResourcesFromContents
 * takes.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using static BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp.EpicTypesClasses;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.InputEntries;
using BelroTo.Mod.GameModes.ConquestBattle;
using BelroTo.Mod.GameModes.SequentialBattle.Client;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod
{
	static class Converters
	{
		public static EpicResource ToResource(this ResourceInputEntry entry)
		{
			return new EpicResource
			{
				Type = entry.Type,
				Quantity = entry.Quantity
			};
		}

		public static ResourceInputEntry ToResourceEntry(this EpicResource entry)
		{
			return new ResourceInputEntry
			{
				Type = entry.Type,
				Quantity = entry.Quantity
			};
		}

		public static ResourceInputEntry ToResourceEntry(int typeId, int amount)
		{
			return new ResourceInputEntry
			{
				Type = TypeById<EpicResourceType>(typeId),
				Quantity = amount
			};
		}
		/// <summary>
		/// Takes stacks greedily in the order they appear in contents until each required amount is
		/// met, copying quality and type but capping quantity. The returned list holds those
		/// partial copies, so the contents list itself is left unchanged.
		/// </summary>
		public static List<EpicResource> ResourcesFromContents(Dictionary<int, int> required, List<EpicResource> contents, out bool resourcesIsEnough, out List<ResourceInputEntry> insufficientResources)
		{
			resourcesIsEnough = true;
			insufficientResources = new List<ResourceInputEntry>();
			List<EpicResource> availableResources = new List<EpicResource>();

			foreach (int res in required.Keys)
			{
				int _amountRequired = required[res];
				int _currentAvailable = 0;
				// A required type id with no matching stacks leaves the whole required amount as a
				// shortfall.
				List<EpicResource> resources = contents.Where(t => t.Type.Id == res).ToList();
				EpicResourceType type = TypeById<EpicResourceType>(res);

				foreach (EpicResource stack in resources)
				{
					// Once the requirement is met, later stacks of the same type are skipped. A
					// required amount of zero or less takes nothing and reports nothing.
					if (_currentAvailable < _amountRequired)
					{
						// Example: 10 required with stacks of 4 and 8 gives copies of 4 and then
						// 6.
						availableResources.Add(new EpicResource
						{
							Quality = stack.Quality,
							Type = stack.Type,
							Quantity = Math.Min(_amountRequired - _currentAvailable, stack.Quantity)
						});
						_currentAvailable += Math.Min(_amountRequired - _currentAvailable, stack.Quantity);
					}
				}

				// Each short type is reported with only the missing amount, and a single short
				// type clears resourcesIsEnough.
				if (_currentAvailable < _amountRequired)
				{
					resourcesIsEnough = false;
					insufficientResources.Add(new ResourceInputEntry
					{
						Type = type,
						Quantity = _amountRequired - _currentAvailable
					});
				}
			}
			return availableResources;
		}
		public static Dictionary<int, int> TypeToAmount(List<ResourceInputEntry> entries)
		{
			Dictionary<int, int> toReturn = new Dictionary<int, int>();
			foreach (ResourceInputEntry entry in entries)
			{
				// Repeated type ids are summed, so entries of 3 and 2 for one type give 5.
				if (!toReturn.ContainsKey(entry.Type.Id)) toReturn.Add(entry.Type.Id, entry.Quantity);
				else
				{
					int current = toReturn[entry.Type.Id];
					toReturn[entry.Type.Id] = current + entry.Quantity;
				}
			}
			return toReturn;
		}
		public static List<EpicResource> GetResourcesForConstruction(List<ResourceInputEntry> requiredRes, List<EpicResource> alreadyContained, List<EpicResource> availableRes, out bool resourcesIsEnough, out List<ResourceInputEntry> insufficientResources)
		{
			// ToDictionary throws if requiredRes lists the same type id twice, unlike
			// TypeToAmount, which sums repeats.
			Dictionary<int, int> _required = requiredRes.ToDictionary(res => res.Type.Id, res => res.Quantity);

			// For each required type, totals the quantity already held across all stacks of that
			// type.
			Dictionary<int, int> _currentContentsDict = requiredRes.ToDictionary(entry => entry.Type.Id, entry =>
				alreadyContained.Sum(epicResource => epicResource.Type == entry.Type ? epicResource.Quantity : 0));

			Dictionary<int, int> _totalRequiredAmounts = new Dictionary<int, int>();
			foreach (int res in _required.Keys)
			{
				if (_currentContentsDict.TryGetValue(res, out int currentAmount))
				{
					// This can go negative when more is already held than required, and
					// ResourcesFromContents then takes nothing for that type.
					_totalRequiredAmounts.Add(res, _required[res] - currentAmount);
				}
				else
				{
					_totalRequiredAmounts.Add(res, _required[res]);
				}
			}

			return ResourcesFromContents(_totalRequiredAmounts, availableRes, out resourcesIsEnough, out insufficientResources);
		}
		public static CapturablePointClientInfo ToClietnInfo(this ConquestReinforcementPoint point)
		{
			return new CapturablePointClientInfo
			{
				Id = point.Id,
				TeamId = point.Team?.Id ?? -1,
				Position = point.Position,
				Name = point.Name,
				ModelName = point.EntityModelName,
				BindedSpawnpoint = point.BindedSpawnPoint
			};
		}
		public static SequentialBattlePointClientInfo ToClietnInfo(this SequentialBattlePoint point)
		{
			return new SequentialBattlePointClientInfo
			{
				Id = point.Id,
				Index = point.Index,
				TeamId = point.Team?.Id ?? -1,
				Position = point.Position,
				Name = point.Name,
				ModelName = point.EntityModelName,
				FlagPropId = point.FlagPropId,
				Reinforced = point.Reinforced,
				Active = point.Active
			};
		}
		public static CapturablePointClientInfo ToClietnInfo(this ConquestVictoryPoint point)
		{
			return new CapturablePointClientInfo
			{
				Id = point.Id,
				TeamId = point.Team?.Id ?? -1,
				Position = point.Position,
				Name = point.Name,
				ModelName = point.EntityModelName
			};
		}
	}
}
