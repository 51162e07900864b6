// The Epic mode (002) against a backend on 127.0.0.1 that answers the sign-up and the world and
// records what the mode posts: the mode loads, builds its grid, and each job is read back from
// the order it sends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Common.HexagonMap;
using BelroTo.Common.Master.Dto.Epic;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.EpicClient.EpicSignalR;
using BelroTo.EpicClient.TheEpic.GUI.Elements;
using BelroTo.Mod;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map.Actions;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Newtonsoft.Json;
using Xunit;

namespace BelroTo.Tests.Epic
{
	[Collection("Engine")]
	public class EpicModeTests : IClassFixture<EpicModeFixture>
	{
		readonly TheEpic _epic;
		readonly EpicModeFixture.Backend _server;

		public EpicModeTests(EpicModeFixture mode)
		{
			_epic = mode.Epic;
			_server = mode.Server;
			_server.Clear();
			_epic.Actions.ActiveAction.MouseClickedRightAction(Hex(0, 0));
			_epic.Actions.UnitSelection.SelectedEntities.Clear();
		}

		[Fact]
		public void ClickingAHexSelectsItAndShowsItsUnits()
		{
			_epic.Actions.ActiveAction.MouseClickedLeftAction(Hex(1, 1));

			Assert.Equal(new DiscretePointDto(1, 1), _epic.Actions.TileSelection.SelectedHex.EpicCoords);
			Assert.Equal(new long[] { 100, 200 }, _epic.Actions.UnitSelection.ShowUnits.Select(u => u.Id).OrderBy(id => id));

			_epic.Actions.ActiveAction.MouseClickedRightAction(Hex(1, 1));
			Assert.Null(_epic.Actions.TileSelection.SelectedHex);
		}

		[Theory]
		[InlineData("move", "SendUnits", 100)]
		[InlineData("charge", "AttackTile", 200)]
		[InlineData("convert", "ConvertTiles", 100)]
		[InlineData("castle", "ClaimCastleArea", 100)]
		[InlineData("teleport", "TeleportUnitsCheat", 100)]
		public void OrderSendsTheUnitsAndTheirPath(string order, string endpoint, long unit)
		{
			var units = _epic.Actions.UnitSelection;
			_epic.Actions.ActiveAction.MouseClickedLeftAction(Hex(1, 1));
			units.Select(units.ShowUnits.Single(u => u.Id == unit));

			Func<bool, object, bool> give = order == "move" ? units.MoveOrder : order == "charge" ? units.ChargeOrder
				: order == "convert" ? units.PeasantConvertOrder : order == "castle" ? (Func<bool, object, bool>)units.PeasantCastleOrder : units.UnitTeleport;
			Assert.True(give(true, null));
			_epic.Actions.ActiveAction.MouseClickedLeftAction(Hex(3, 1));

			var sent = JsonConvert.DeserializeObject<GroupMovementOrderDto>(_server.WaitFor(endpoint));
			Assert.Equal(new[] { unit }, sent.Ids);
			var path = sent.MovementOrder.MovementDirections.ToList();
			Assert.Equal(new DiscretePointDto(1, 1), path.First());
			Assert.Equal(new DiscretePointDto(3, 1), path.Last());
			Assert.Equal(((CubeCoordinates)path.First()).IntDistance((CubeCoordinates)path.Last()), path.Count - 1);
			// One order only: a teleport is not also sent as a move.
			Thread.Sleep(300);
			Assert.Equal(new[] { endpoint }, _server.Orders());
			Assert.IsType<EpicActionHexSelection>(_epic.Actions.ActiveAction);
		}

		[Fact]
		public void RecruitingTurnsTheSelectedPeasantsIntoTheHomeCastleLoadout()
		{
			var recruitment = _epic.Actions.ArmyRecruitment;
			_epic.Actions.ActiveAction.MouseClickedLeftAction(Hex(0, 0));
			var loadout = recruitment.GetAvailableRecruitments();
			Assert.Equal(300, loadout.Id);
			// Nothing to recruit until peasants are selected.
			Assert.False(recruitment.RecruitTroop(false, loadout));

			_epic.Actions.UnitSelection.Select(_epic.Actions.UnitSelection.ShowUnits.Single());
			Assert.True(recruitment.RecruitTroop(true, loadout));

			var sent = JsonConvert.DeserializeObject<RecruitmentOrderDto>(_server.WaitFor("RecruitUnits"));
			Assert.Equal(new long[] { 101 }, sent.PeasantIds);
			Assert.Equal(300, sent.TroopLoadoutId);
		}

		[Fact]
		public void KingdomPickerAutoJoinedTheEmptiestKingdomOfTheRegion()
		{
			// Start signed up through the picker: region South, then Auto.
			Assert.Equal(1, JsonConvert.DeserializeObject<KingdomDto>(_server.Registration).Id);
			Assert.Equal(1, _epic.Data.MyKingdom.Id);
		}

		MapGridHex Hex(int x, int y) => _epic.Grid.TerrainHexMap.GetHexByCoordinate(new DiscretePointDto(x, y));
	}

	[Collection("Engine")]
	public class TroopDesignerTreeTests
	{
		public TroopDesignerTreeTests(EngineFixture engine) { }

		[Fact]
		public void OnlyARootOrAChildOfAnActiveItemCanBeEquipped()
		{
			var tree = new EpicItemTreeDto
			{
				[ItemBlueprintType.Gloves] = new EpicItemTreeNodeDto
				{
					Children = new List<EpicItemTreeNodeDto> { new EpicItemTreeNodeDto { PeasantCost = 5, Children = new List<EpicItemTreeNodeDto>() } }
				}
			};
			var designer = new GuiTroopDesignerTree(tree, new TroopLoadoutDto());
			var canEquip = new List<bool>();
			designer.CanEquip += b => canEquip.Add(b);

			// Nothing of the loadout is in the tree, so no item is active.
			var items = Descendants(designer).Where(c => c.Tag is EpicItemTreeDesignNodeDto).ToList();
			EpicModeFixture.Click(items.Single(c => ((EpicItemTreeDesignNodeDto)c.Tag).Parent == null));
			EpicModeFixture.Click(items.Single(c => ((EpicItemTreeDesignNodeDto)c.Tag).Parent != null));

			Assert.Equal(new[] { true, false }, canEquip);
		}

		static IEnumerable<Control> Descendants(Control control) =>
			control.Children.Concat(control.Children.SelectMany(Descendants));
	}

	/// <summary>
	/// The mode the Epic tests share, started once: the mod's master server client keeps the first
	/// address, and a mode's grid keeps working on TheEpic.Self. Disposing ends it as a mode's end
	/// does.
	/// </summary>
	public sealed class EpicModeFixture : IDisposable
	{
		internal readonly Backend Server = new Backend();
		internal TheEpic Epic;
		readonly EngineFixture _engine = new EngineFixture();

		public EpicModeFixture()
		{
			Start();
		}

		public void Dispose() => BattleEvent.CleanBattleEnd();

		/// <summary>
		/// Starts the mode as TheEpic.Start and its map do, signed out: the kingdom picker joins a
		/// kingdom, then the world loads and the grid is built.
		/// </summary>
		void Start()
		{
			World.Clear();
			World.Create(new Vector3(-188500, -188500, -81000), new Vector3(188500, 188500, 81000));
			Epic = new TheEpic();
			Epic.Data = new EpicNetworkData();
			Epic.Grid = new EpicGrid();
			Epic.Actions = new EpicActions();
			Epic.Gui = new TheEpicGui();
			Epic.GuiWindow = new TheEpicGuiWindow();
			Epic.EpicTooltip = new EpicTooltip();
			Epic.NewGui = new GuiManager(World.Window, true);
			Epic.NewGui.Add(Epic.Gui);
			Epic.NewGui.Add(Epic.GuiWindow);
			Epic.NewGui.Add(Epic.EpicTooltip);

			Epic.Data.Register();
			Pump(() => Epic.Gui.Children.OfType<EpicSelectKingdom>().Any());
			var picker = Epic.Gui.Children.OfType<EpicSelectKingdom>().Single();
			Click(Buttons(picker).Single(b => b.Text == "South"));
			Click(Buttons(picker).Single(b => b.Text == "Auto"));
			Pump(() => Epic.Data.Loaded);

			Epic.Grid.Initialize();
			Pump(() => Epic.Grid.TerrainHexMap.Tiles.All(t => t != null));
		}

		void Pump(Func<bool> done)
		{
			for (int i = 0; i < 500 && !done(); i++)
			{
				_engine.Frame();
				Thread.Sleep(10);
			}
			Assert.True(done());
		}

		static IEnumerable<Button> Buttons(Control control) =>
			control.Children.OfType<Button>().Concat(control.Children.SelectMany(Buttons));

		internal static void Click(Control control) =>
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, null);

		/// <summary>
		/// A 6 x 4 map of fields; kingdom 1 holds the west half and has its home castle on (0, 0),
		/// where peasants 101 wait; peasants 100 and army 200 of player 10 stand on (1, 1). The
		/// player is signed out until it posts its kingdom.
		/// </summary>
		internal sealed class Backend
		{
			readonly HttpListener _listener = new HttpListener();
			readonly List<Tuple<string, string>> _posts = new List<Tuple<string, string>>();
			bool _signedUp;
			public string Registration;

			public Backend()
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				var port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
				_listener.Start();
				Task.Run(() => { while (true) Answer(_listener.GetContext()); });

				MasterServerFixture.PointModAt("http://127.0.0.1:" + port);
			}

			public void Clear()
			{
				lock (_posts) _posts.Clear();
			}

			public string WaitFor(string endpoint)
			{
				for (int i = 0; i < 500; i++)
				{
					lock (_posts)
					{
						var post = _posts.FirstOrDefault(p => p.Item1 == endpoint);
						if (post != null) return post.Item2;
					}
					Thread.Sleep(10);
				}
				throw new TimeoutException(endpoint);
			}

			public string[] Orders()
			{
				lock (_posts) return _posts.Select(p => p.Item1).ToArray();
			}

			void Answer(HttpListenerContext context)
			{
				var path = context.Request.Url.AbsolutePath.Replace("/api/TheEpic/", "");
				object answer = null;
				if (context.Request.HttpMethod == "POST")
				{
					var body = new StreamReader(context.Request.InputStream).ReadToEnd();
					lock (_posts) _posts.Add(Tuple.Create(path, body));
					if (path == "Register")
					{
						Registration = body;
						_signedUp = true;
						answer = Register();
					}
				}
				else
					answer = path == "Register" ? Register() : (object)World();

				var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
				context.Response.ContentType = "application/json";
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}

			static readonly EpicInstanceDto North = new EpicInstanceDto { InstanceId = 1, Name = "North", TurnTime = 12, TickTime = TimeSpan.FromHours(1), PeasantsConvertTileCost = 10 };
			static readonly EpicInstanceDto South = new EpicInstanceDto { InstanceId = 2, Name = "South", TurnTime = 12, TickTime = TimeSpan.FromHours(1), PeasantsConvertTileCost = 10 };

			// Auto in region South picks West, the South kingdom with the fewest players.
			static List<KingdomDto> Kingdoms() => new List<KingdomDto>
			{
				new KingdomDto { Id = 1, InstanceId = 2, Name = "West", PlayerIds = new List<long> { 11 }, StartPosition = new DiscretePointDto(0, 0) },
				new KingdomDto { Id = 2, InstanceId = 1, Name = "North", PlayerIds = new List<long>(), StartPosition = new DiscretePointDto(5, 0) },
				new KingdomDto { Id = 3, InstanceId = 2, Name = "East", PlayerIds = new List<long> { 12, 13 }, StartPosition = new DiscretePointDto(5, 3) },
			};

			EpicPlayerWithPassphraseDto Me() => new EpicPlayerWithPassphraseDto { Id = 10, Name = "me", KingdomId = 1 };

			static EpicTickInfoDto Tick() => new EpicTickInfoDto { LastTick = DateTime.UtcNow, LastTurn = DateTime.UtcNow };

			EpicRegisterDto Register() => new EpicRegisterDto
			{
				EpicInstance = South, EpicTickInfo = Tick(), Kingdoms = Kingdoms(),
				EpicInstances = new List<EpicInstanceDto> { North, South }, SignedUp = _signedUp, MyPlayer = _signedUp ? Me() : null
			};

			WorldSummaryDto World() => new WorldSummaryDto
			{
				TickInfo = Tick(), MyPlayer = Me(), Kingdoms = Kingdoms(),
				Players = new List<EpicPlayerDto> { new EpicPlayerDto { Id = 10, Name = "me", KingdomId = 1 } },
				Tiles = Enumerable.Range(0, 24).Select(i => new TileDto
				{
					Id = i + 1, Position = new DiscretePointDto(i % 6, i / 6), TerrainType = TileTerrainType.Field,
					KingdomOwnerId = i % 6 < 3 ? 1 : 0, IsOwnedByKingdom = i % 6 < 3
				}).ToList(),
				Peasants = new List<PeasantDto>
				{
					new PeasantDto { Id = 100, OwnerId = 10, KingdomId = 1, Amount = 50, SpeedPoints = 10, SpeedPointsPerTurn = 10, Position = new DiscretePointDto(1, 1) },
					new PeasantDto { Id = 101, OwnerId = 10, KingdomId = 1, Amount = 30, SpeedPoints = 10, SpeedPointsPerTurn = 10, Position = new DiscretePointDto(0, 0) },
				},
				Armies = new List<ArmyDto>
				{
					new ArmyDto { Id = 200, OwnerId = 10, KingdomId = 1, Amount = 20, SpeedPoints = 10, SpeedPointsPerTurn = 10, LoadoutId = 300, Position = new DiscretePointDto(1, 1) },
				},
				TroopLoadout = new List<TroopLoadoutDto> { new TroopLoadoutDto { Id = 300, Name = "Spearmen", KingdomId = 1, RecruitmentPlaceId = 0 } },
				Castles = new List<CastleDto>(), Battles = new List<BattleDto>(), TileClaimInProgress = new List<TileClaimInProgressDto>(),
			};
		}
	}
}
