using BelroTo.Mod;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Orders;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Containers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Server;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.InputEntries;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace BelroTo.Tests.Modes
{
	[Collection("Engine")]
	public class EpicTests : IClassFixture<MasterServerFixture>
	{
		readonly EngineFixture _engine;

		public EpicTests(EngineFixture engine, MasterServerFixture master)
		{
			_engine = engine;
			MasterServerFixture.PointModAt(master.Address);
		}

		[Fact]
		public void WorldServerLoadsItsTileAndNumbersNewItemsFromTheMasterServersBlock()
		{
			OnEpicMap(true, run =>
			{
				var epic = (global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Epic)global::BelroTo.Mod.BelroTo.Game;
				Assert.True(epic.IsServer);
				Assert.True(EpicServerController.Self.IsLoaded);
				run.Frames(2);
				// The master-server stand-in hands out the block 1000..1999.
				Assert.Equal(1000, EpicServerController.Self.ObtainItemId());
				Assert.Equal(1001, EpicServerController.Self.ObtainItemId());
			});
		}

		// A player's login asks the master server for the player; the password goes in the body, not the address.
		// Its own stand-in, so the class's one hands out its first item block to the test above.
		[Fact]
		public void LoginKeepsThePasswordOutOfTheAddress()
		{
			using (var master = new MasterServerFixture(null))
			OnEpicMap(true, run =>
			{
				global::BelroTo.Mod.BelroTo.EpicMode.Server.LoginPlayer(new BelroTo.Sdk.Internals.Network.Player(), "Tester", "pw123");
				Assert.True(MasterServerFixture.Until(_engine, () => master.Log.Contains("GetPlayerByLogin")), master.Log);
				Assert.DoesNotContain("pw123", master.Log);
			});
		}

		// The Epic client saves each prop grid as it closes; its bits end mid-byte (a 12-bit version first).
		[Fact]
		public void SavingAPropGridWritesItsFile()
		{
			var grid = new PropGrid { Path = Path.Combine(Path.GetTempPath(), "BelroTo.Tests.grid.epr") };
			File.Delete(grid.Path);
			grid.SaveGrid();
			Assert.True(File.Exists(grid.Path));
			File.Delete(grid.Path);
		}

		// A client's own `host epic`: a listen host, which the mode runs as its server; its frames run on.
		[Fact]
		public void ListenHostRunsItsFramesAsTheServer()
		{
			OnEpicMap(false, run =>
			{
				var epic = (global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Epic)global::BelroTo.Mod.BelroTo.Game;
				Assert.True(epic.IsServer);
				run.Frames(2);
				Assert.True(EpicServerController.Self.IsLoaded);
			});
		}

		// A player's deconstruction of a prop 100 units away is refused: the prop stays, and so does the master server's.
		[Fact]
		public void RefusedDeconstructionIsNotToldToTheMasterServer()
		{
			using (var master = new MasterServerFixture())
			OnEpicMap(true, run =>
			{
				var player = new EpicPlayer();
				player.ActiveCharacter = new EpicCharacter(player, "Far", new Transform(new Vector3(150, 50, 0)));
				global::BelroTo.Mod.BelroTo.EpicMode.Server.ActivePlayersDictionary[Network.ServerPlayer] = player;
				// a crate with a model (the map's types list none)
				var crate = PropType.LootingContainer;
				GiveModel(crate);
				var prop = crate.Grid.AddProp(crate, 0, new Transform(new Vector3(50, 50, 0)));
				var message = EpicNetworkConstructing.DeconstructProp;
				var element = message.GetType().GetField("_propId", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(message);
				element.GetType().GetProperty("Value").SetValue(element, prop.GridTileId());

				message.OnMessageReceived(Network.ServerPlayer, NetmsgConnection.Server);
				Assert.False(MasterServerFixture.Until(_engine, () => master.Log.Contains("DeconstructProp"), 2000));
			});
		}

		// A waypoint on a crate, mapped as SaveWaypoint posts it to the master server and back as a player's login reads it: it keeps its prop.
		[Fact]
		public void SavedWaypointKeepsItsProp()
		{
			using (var master = new MasterServerFixture())
			OnEpicMap(true, run =>
			{
				var waypoint = new EpicWaypoint { Id = 1, Name = "Crate", PropType = PropType.LootingContainer, PropId = new BelroTo.Common.GridTileIdDto() };
				var read = WaypointMapper.Map(WaypointMapper.Map(waypoint));
				Assert.True(read.HasProp);
				Assert.Same(PropType.LootingContainer, read.PropType);
			});
		}

		// A bot's take order (ToContainer false) beside an item container: the hammer in it goes to the bot.
		[Fact]
		public void TakeOrderTakesTheItemsFromTheContainer()
		{
			using (var master = new MasterServerFixture())
			OnEpicMap(true, run =>
			{
				var chest = PropType.ItemContainer;
				GiveModel(chest);
				var prop = chest.Grid.AddProp(chest, 0, new Transform(new Vector3(50, 50, 0)));
				var hammer = new EpicItem(EpicTypesClasses.TypeByName<EpicItemType>("ItemHammer")) { Id = 7 };
				prop.Prop = new EpicContainerProp(prop, new List<EpicItem> { hammer }, new List<EpicResource>());
				var player = new EpicPlayer { EnginePlayer = Network.ServerPlayer };
				var bot = new EpicCharacter(player, "Bot", new Transform(new Vector3(52, 50, 0)));
				bot.AiSettings.Orders.Add(new EpicContainerInteractionAiOrder
				{
					ContainerWaypoint = new EpicWaypoint { PropId = prop.GridTileId() },
					Items = new List<EpicItem> { hammer },
					Resources = new List<EpicResource>(),
					ToContainer = false,
				});

				bot.AiSettings.StartFromFirstOrder(bot);
				Assert.Contains(hammer, bot.ContainedItems);
			});
		}

		// A bot's construction order on the site of a two-stage building that waits for its second stage's logs, none on
		// the bot and no container to fetch them from: the bot goes on past its order (its last, so it stops).
		[Fact]
		public void ConstructionOrderWithoutResourcesOrContainerGoesOn()
		{
			using (var master = new MasterServerFixture())
			OnEpicMap(true, run =>
			{
				var site = PropType.ConstructionSite;
				GiveModel(site);
				var prop = site.Grid.AddProp(site, 0, new Transform(new Vector3(50, 50, 0)));
				var logs = new ResourceInputEntry { Type = EpicTypesClasses.TypeByName<EpicResourceType>("ResourceLog"), Quantity = 5 };
				var stage = new BuildingActionStage { Resources = new List<ResourceInputEntry> { logs }, Tools = new List<ItemInputEntry>() };
				prop.Prop = new ConstructionSiteProp
				{
					PropObject = prop,
					Stage = 1,
					Container = new EpicConstructionPropContainer(new List<EpicResource>()),
					BuildingAction = new BuildingAction { Stages = new List<BuildingActionStage> { stage, stage } },
				};
				var bot = new EpicCharacter(new EpicPlayer { EnginePlayer = Network.ServerPlayer }, "Bot", new Transform(new Vector3(52, 50, 0)));
				bot.AiSettings.Orders.Add(new EpicConstructionSiteUpdateAiOrder { ConstructionWaypoint = new EpicWaypoint { PropId = prop.GridTileId() } });

				bot.AiSettings.StartFromFirstOrder(bot);
				Assert.Equal(-1, bot.AiSettings.CurrentOrderIndex);
			});
		}

		// A character's drop of a hammer it holds: the master server is told of the prop now holding it, under the character.
		[Fact]
		public void DroppedItemIsPostedToTheMasterServer()
		{
			using (var master = new MasterServerFixture())
			OnEpicMap(true, run =>
			{
				GiveModel(PropType.ItemContainer);
				var character = new EpicCharacter(new EpicPlayer { EnginePlayer = Network.ServerPlayer }, "Dropper", new Transform(new Vector3(50, 50, 0))) { Id = 5 };
				var hammer = new EpicItem(EpicTypesClasses.TypeByName<EpicItemType>("ItemHammer")) { Id = 7 };
				character.AddItem(hammer);

				EpicControllers.InventoryManagement.DropItem(character, hammer);
				Assert.True(MasterServerFixture.Until(_engine, () => master.Log.Contains("CreateLootingContainer/5")), master.Log);
			});
		}

		// The world server's load, with a yield the master server holds (posted as SpawnYield posts it): the yield lies
		// on its tile, where harvesting looks for yields.
		[Fact]
		public void LoadedYieldIsOnItsTile()
		{
			using (var master = new MasterServerFixture())
			OnEpicMap(true, run =>
			{
				EpicTypesClasses.Self.Yields.Add(new YieldType { Id = 90, MachineName = "YieldBerries" });
				var position = new Vector3(50, 50, 0);
				Online.StandIn.Me(master).Post("api/yield/CreateYield", new BelroTo.Common.YieldDto { Id = 42, TypeId = 90, Position = position.Map() });

				EpicServerController.Self.WorldController.InitialLoad(700);
				Assert.Contains(YieldGrid.GetYieldsInRadius(position, 10, y => true), y => y.Id == 42);
			});
		}

		// A yield spawned on the world server lies on its tile at once, not only after the next load.
		[Fact]
		public void SpawnedYieldIsOnItsTile()
		{
			using (var master = new MasterServerFixture())
			OnEpicMap(true, run =>
			{
				var position = new Vector3(50, 50, 0);
				EpicServerController.Self.YieldIds.AddRange(new long[] { 42, 142 });
				EpicServerController.Self.WorldController.SpawnYield(new YieldType { Id = 90 }, 7, position);
				Assert.Contains(YieldGrid.GetYieldsInRadius(position, 10, y => true), y => y.Id == 42);
			});
		}
	

		// The epic mode on its map; the resource spawner's thread ends after its current one-second pass.
		void OnEpicMap(bool dedicated, System.Action<ModeRun> body)
		{
			using (var run = new ModeRun(_engine, "epic", dedicated, "epic"))
			{
				try { body(run); }
				finally
				{
					EpicControllers.ResourceSpawn.Stop();
					Thread.Sleep(1100);
				}
			}
		}

		// A model for a prop type that the map's types list none for.
		static void GiveModel(PropType type) =>
			((System.Collections.IList)typeof(PropType).GetField("_models", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(type))
				.Add(new PropType.ModelWithWeight { Model = Assets.Get<Blueprint>("/mod/x-misc/spawn_point") });
	}
}
