// Stands in for the master server's barracks endpoints: initial/partial data, the unlockable item
// catalogue, equipping, crafting, dropping, the shop, tutorials and quests of one character.
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds;
using BelroTo.Common.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod;
using static MasterServer.Server;

namespace MasterServer
{
	static class Barracks
	{
		public static void Register()
		{
			On("GET", "api/BattlegroundsServers/GetUnlockableItems", r => Store.Template.MasterData.Unlockables, false);

			On("GET", "api/Battlegrounds/Barracks/InitialData", r =>
			{
				var part = Store.Partial(r.Player);
				return new BarracksInitialDataDto
				{
					MasterData = Store.Template.MasterData,
					Character = part.Character,
					Items = part.Items,
					AwardedItems = part.AwardedItems,
					Quests = part.Quests,
					HasCompletedTutorial = part.HasCompletedTutorial,
					QuestProgression = part.QuestProgression,
					HallOfFameEntries = Store.Template.HallOfFameEntries
				};
			});
			On("GET", "api/Battlegrounds/Barracks/PartialData", r => Store.Partial(r.Player));

			On("GET", "api/Battlegrounds/Items/Equip", r =>
			{
				var item = Owned(r);
				if (item == null)
					return Fail(400, "Item not in inventory");
				var slot = SlotFor(item.Type);
				if (slot == null)
					return Fail(400, "No equipment slot for " + item.Type);
				r.Player.Equipment.RemoveAll(e => e.Slot == slot.Value || e.ItemId == item.Id);
				r.Player.Equipment.Add(new EquipmentDto { Id = Store.NextId(), Slot = slot.Value, ItemId = item.Id });
				return Equipment(r.Player);
			});
			On("GET", "api/Battlegrounds/Items/Unequip", r =>
			{
				r.Player.Equipment.RemoveAll(e => e.ItemId == r.QL("itemId"));
				return Equipment(r.Player);
			});
			On("GET", "api/Battlegrounds/Items/Drop", r =>
			{
				var item = Owned(r);
				if (item == null)
					return Fail(400, "Item not in inventory");
				Remove(r.Player, item);
				return Equipment(r.Player);
			});
			// ?type=N&name=&partIds=A&partIds=B : a new item of the given parts
			On("GET", "api/Battlegrounds/Items/Craft", r =>
			{
				var parts = (r.Query.GetValues("partIds") ?? new string[0]).Select(long.Parse).ToList();
				if (parts.Any(id => Store.Template.MasterData.Parts.All(p => p.Id != id)))
					return Fail(400, "Unknown part");
				var item = new ItemDto
				{
					Id = Store.NextId(),
					Type = (ItemBlueprintType)(int)r.QL("type", 0),
					Name = r.Q("name") ?? "",
					PartIds = parts,
					Projectiles = new Dictionary<string, int>()
				};
				r.Player.Inventory.Add(item);
				return item;
			});

			// the prices the client shows (ShopModel.SyncItems): Cost = the unlockable's Threshold, a sale
			// gives Max(Cost / 2, 1)
			On("POST", "api/Battlegrounds/Shop/Buy/{id}", r =>
			{
				var u = Store.Template.MasterData.Unlockables.FirstOrDefault(x => x.Id == r.QL("masterdataitemid"));
				if (u == null)
					return Fail(400, "Unknown item");
				var points = r.Player.Character.Points;
				if (points.Currency < u.Threshold)
					return Fail(400, "Not enough currency");
				points.Currency -= (int)u.Threshold;
				r.Player.Inventory.Add(ItemFrom(u));
				return Store.Partial(r.Player);
			});
			On("POST", "api/Battlegrounds/Shop/Sell/{id}", r =>
			{
				var item = r.Player.Inventory.FirstOrDefault(i => i.Id == r.QL("inventoryitemid"));
				var u = Store.Template.MasterData.Unlockables.FirstOrDefault(x => x.Id == item?.UnlockedItemId);
				if (u == null)
					return Fail(400, "Item not sellable");
				Remove(r.Player, item);
				r.Player.Character.Points.Currency += Math.Max((int)u.Threshold / 2, 1);
				return Store.Partial(r.Player);
			});

			// JSON true when this tutorial is completed for the first time
			On("GET", "api/Battlegrounds/Character/CompleteTutorial/{id}", r =>
			{
				var p = Character(r);
				return p == null ? Fail(404, "Unknown character") : (object)p.Tutorials.Add(r.Q("tutorial_reference") ?? "");
			}, false);
			// JSON true while the character has completed no tutorial yet
			On("GET", "api/Battlegrounds/Character/SeenTutorial/{id}", r =>
			{
				var p = Character(r);
				return p == null ? Fail(404, "Unknown character") : (object)(p.Tutorials.Count == 0);
			}, false);

			// game servers: a character's quests, and the progress they counted
			On("GET", "api/Battlegrounds/Quest/GetPlayerQuests/{id}", r => Character(r)?.Quests ?? new List<QuestDto>(), false);
			On("POST", "api/Battlegrounds/Quest/IncrementPlayerQuests", r =>
			{
				foreach (var inc in r.BodyAs<List<ObjectiveIncrementDto>>() ?? new List<ObjectiveIncrementDto>())
					Increment(Store.ById(inc.CharacterId), inc.QuestObjective, inc.Value);
				return Text("");
			}, false);
		}

		/// <summary>Adds to the objective's progress in each of the player's quests that has it.</summary>
		public static void Increment(Player p, QuestObjective objective, int value)
		{
			foreach (var quest in p?.Quests ?? new List<QuestDto>())
			{
				int index;
				try { index = QuestConstants.GetObjectives(quest.QuestType, quest.Difficulty).IndexOf(objective); }
				catch (Exception) { continue; }
				if (index >= 0 && quest.ObjectiveProgress != null && index < quest.ObjectiveProgress.Length)
					quest.ObjectiveProgress[index] += value;
			}
		}

		public static ItemDto ItemFrom(UnlockableItemDto u) => new ItemDto
		{
			Id = Store.NextId(),
			Type = u.Type,
			UnlockedItemId = u.Id,
			Name = u.Name,
			PartIds = u.PartIds ?? new List<long>(),
			Projectiles = u.Projectiles ?? new Dictionary<string, int>()
		};

		static Player Character(Req r) => long.TryParse(r.Id, out var id) ? Store.ById(id) : r.Player;

		static ItemDto Owned(Req r) => r.Player.Inventory.FirstOrDefault(i => i.Id == r.QL("itemId"));

		static void Remove(Player p, ItemDto item)
		{
			p.Inventory.Remove(item);
			p.Equipment.RemoveAll(e => e.ItemId == item.Id);
		}

		/// <summary>The slot whose accepted types (Common's EquipmentSlotExtensions) hold the item's type.</summary>
		static EquipmentSlot? SlotFor(ItemBlueprintType type)
		{
			foreach (EquipmentSlot slot in Enum.GetValues(typeof(EquipmentSlot)))
			{
				try
				{
					if (slot.GetTypes().Contains(type))
						return slot;
				}
				catch (KeyNotFoundException) { }
			}
			return null;
		}

		static EquipmentCollectionDto Equipment(Player p) =>
			new EquipmentCollectionDto { CharacterId = p.Character.Id, Equipment = p.Equipment };
	}
}
