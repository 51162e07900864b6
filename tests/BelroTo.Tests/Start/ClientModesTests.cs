// The game modes' client side as a client starts them: connected to a server (the engine stand-in
// answers Connect by making the engine a client; no connection is made), the server's "setGamemode"
// message names the mode and its map, and the client loads the map, switches to the mode and
// starts its battle; the test puts the state back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using BelroTo.Mod;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Orders;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels.Orders;
using BelroTo.Mod.Systems.Barracks;
using BelroTo.Mod.Systems.MainMenu;
using BelroTo.Sdk.Internals;
using Xunit;
using Network = BelroTo.Sdk.Internals.Network.Network;

namespace BelroTo.Tests.Start
{
	[Collection("Engine")]
	public class ClientModesTests : IDisposable
	{
		const string Map = "start_blank";
		static readonly string Run = Path.Combine(Path.GetTempPath(), "BelroTo.Tests.Start");

		readonly string _cwd = Environment.CurrentDirectory;
		readonly Gamemode _previous = global::BelroTo.Mod.BelroTo.Game;
		readonly QuestSideLog _questLog = QuestSideLog.I;
		readonly EngineFixture _engine;

		// The fixture binds the engine stand-in.
		public ClientModesTests(EngineFixture engine)
		{
			_engine = engine;
			LayOut();
			Environment.CurrentDirectory = Run;
			EngineFixture.Configure();
			ManualConfig.LoadConfig();
			MappedInputConfig.LoadConfig();
			VoiceCommandsInputConfig.LoadConfig();
			EmoteCommandInputConfig.LoadConfig();
			ClientSound();
		}

		/// <summary>Init's step before any mode on a client: the sound device (FMOD), the sound list and rules (a mode
		/// starts its ambience). Made again when an earlier test made them as a dedicated server does (no device).</summary>
		internal static void ClientSound()
		{
			if (typeof(SoundSystem).GetField("__system", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) != null) return;
			SoundSystem._soundsDictionary?.Clear();
			SoundSystem.Initialize();
		}

		public void Dispose()
		{
			// A battle's HUD quest log listens to the barracks' quests until the next one replaces it.
			if (QuestSideLog.I != _questLog)
			{
				BattleEvent.GameFrameStarted(QuestSideLog.I.Update, false);
				BarracksSystem.Instance.QuestManager.OnQuestsUpdated -= QuestSideLog.I.UpdateQuests;
				BarracksSystem.Instance.QuestManager.OnQuestVisibilityChanged -= QuestSideLog.I.UpdateQuests;
				QuestSideLog.I = _questLog;
			}
			Network.Stop();
			World.Clear();
			BattleEvent.CleanBattleEnd();
			BattleEvent.ResetBattleState();
			global::BelroTo.Mod.BelroTo.Game = _previous;
			Environment.CurrentDirectory = _cwd;
		}

		// What the client does with the server's "setGamemode" message (every mode's client side starts there): the Epic
		// mode's client side adds its gameplay panels and shows the authorization panel a second later.
		[Fact]
		public void ServerNamedEpicModeStartsItsClientSide()
		{
			if (global::BelroTo.Mod.BelroTo.Game == null) Gamemode.SetGamemode("mainmenu");
			Network.Connect("127.0.0.1", 41447);
			Assert.True(Network.IsClient);
			// A new connection's player: nothing of an earlier session's.
			Network.MyPlayer.UserData = null;

			var message = global::BelroTo.Mod.BelroTo.Game.NetMsg.SetGamemode;
			Set(message, "_mode", "e");
			Set(message, "_map", Map);
			message.OnMessageReceived(null, NetmsgConnection.Client);

			Assert.IsType<global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Epic>(global::BelroTo.Mod.BelroTo.Game);
			var gui = global::BelroTo.Mod.BelroTo.Game.GuiManager;
			Assert.False(gui.IsControlShown("AuthorizationPanel"));
			Assert.True(MasterServerFixture.Until(_engine, () => gui.IsControlShown("AuthorizationPanel")));
		}

		// The authorization panel's login keeps the name in epicLogin.cfg, not the password.
		[Fact]
		public void EpicLoginStoresNoPassword()
		{
			ServerNamedEpicModeStartsItsClientSide();
			global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.EpicClientController.Self.LoginPlayer("Tester", "pw123");
			Assert.DoesNotContain("pw123", File.ReadAllText("epicLogin.cfg"));
		}

		// An edited construction order, saved as it was filled in, keeps its site and container.
		[Fact]
		public void EditedConstructionOrderKeepsItsWaypoints()
		{
			ServerNamedEpicModeStartsItsClientSide();
			var me = EpicClientController.Self.MyPlayer = new EpicPlayer();
			EpicWaypoint site = new EpicWaypoint { Name = "site", HasProp = true }, box = new EpicWaypoint { Name = "box", HasProp = true };
			me.Waypoints.AddRange(new[] { site, box });
			var order = new EpicConstructionSiteUpdateAiOrder { ConstructionWaypoint = site, ContainerWaypoint = box, HasContainerWaypoint = true };
			var panel = global::BelroTo.Mod.BelroTo.Game.GuiManager.GetControl<EpicConstructionSiteUpdateOrderEditPanel>(EpicConstructionSiteUpdateOrderEditPanel.Name);
			panel.InitialFill(null, order, false);
			panel.SaveInternal();
			Assert.Same(site, order.ConstructionWaypoint);
			Assert.Same(box, order.ContainerWaypoint);
		}

		[DllImport("enginestandin")] static extern void enginestandin_input(int npressed, int[] pressed, int nraised, int[] raised, float x, float y);

		// The conquest battle's client side as its server's welcome and synchronisation messages leave it, with the menu
		// closed (its bar's Close): the squad chat's keys (right Control and right Alt held, then Enter) open the squad
		// chat, and not the chat to all that Enter alone opens.
		[Fact]
		public void ConquestSquadChatKeysOpenTheSquadChatAlone()
		{
			if (global::BelroTo.Mod.BelroTo.Game == null) Gamemode.SetGamemode("mainmenu");
			Network.Connect("127.0.0.1", 41447);
			Network.MyPlayer.UserData = null;
			var message = global::BelroTo.Mod.BelroTo.Game.NetMsg.SetGamemode;
			Set(message, "_mode", "cb");
			Set(message, "_map", Map);
			message.OnMessageReceived(null, NetmsgConnection.Client);
			ConquestBattleNetworkPlayerInitialization.WelcomeMessage.OnMessageReceived(null, NetmsgConnection.Client);
			ConquestBattleNetworkPlayerInitialization.SynchronizingFinishedMessage.OnMessageReceived(null, NetmsgConnection.Client);
			global::BelroTo.Mod.BelroTo.ConquestBattle.Client.Menu.Hide();
			var gui = global::BelroTo.Mod.BelroTo.Game.GuiManager;
			int[] keys = { (int)KeyCode.ControlRight, (int)KeyCode.AltRight, (int)KeyCode.Enter };
			try
			{
				enginestandin_input(2, keys.Take(2).ToArray(), 0, new int[0], 960, 540);
				_engine.Frame();
				enginestandin_input(3, keys, 0, new int[0], 960, 540);
				_engine.Frame();
				Assert.True(gui.IsControlShown("SquadChatPanel"));
				Assert.False(gui.IsControlShown("AllChatPanel"));
			}
			finally
			{
				enginestandin_input(0, new int[0], 3, keys, 960, 540);
				_engine.Frame();
				enginestandin_input(0, new int[0], 0, new int[0], 960, 540);
			}
		}

		// The voice command keys a mode's VoiceCommands reads: Options -> Voice commands, Reset Defaults, Hello rebound
		// (as the screen's key capture stores it), then Reset Defaults again gives Hello its default key back.
		[Fact]
		public void VoiceBindingsResetAfterARebindGivesTheDefaultKey()
		{
			var screen = new VoiceCommandsBindings(My.MainMenu);
			var reset = Descendants(screen).OfType<Sdk.Gui.Label>().Single(l => l.Text == "Reset Defaults");
			Click(reset);
			var hello = VoiceCommandsInputConfig.Bindings[VoiceCommandsAction.Hello];
			try
			{
				VoiceCommandsInputConfig.Bindings[VoiceCommandsAction.Hello] = KeyCode.F6;
				Click(reset);
				Assert.Equal(hello, VoiceCommandsInputConfig.Bindings[VoiceCommandsAction.Hello]);
			}
			finally
			{
				VoiceCommandsInputConfig.Bindings[VoiceCommandsAction.Hello] = hello;
				VoiceCommandsInputConfig.SaveConfig();
			}
		}

		static void Click(Sdk.Gui.Control control) => typeof(Sdk.Gui.Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, null);

		static IEnumerable<Sdk.Gui.Control> Descendants(Sdk.Gui.Control control) => control.Children.SelectMany(c => new[] { c }.Concat(Descendants(c)));

		static void Set(AbstractNetmsgAction message, string element, string value)
		{
			object e = message.GetType().GetField(element, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(message);
			e.GetType().GetProperty("Value").SetValue(e, value);
		}

		// The run folder: the repository's data and a blank placeholder map made by the mod's own map file.
		internal static void LayOut()
		{
			string mod = Path.Combine(Run, "Mods", "BelroTo"), data = Path.Combine(EngineFixture.Repository(), "BelroTo.Mod", "Data");
			foreach (var file in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
			{
				string target = Path.Combine(mod, "Data", file.Substring(data.Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target, true);
			}
			// The stand-in knows a blueprint by its GUID, and lists it in its folder, once it was looked up by its
			// path; the map's loader keeps the folder's list from its first use (maybe an earlier test's).
			var spawn = Assets.Get<Blueprint>("/mod/x-misc/spawn_point").Guid;
			((HashSet<Guid>)typeof(PropChunker).GetField("_xMiscBlueprints", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Add(spawn);
			string map = Path.Combine(mod, "Maps", Map + ".fxmap"), grid = Path.Combine(Path.ChangeExtension(map, null), "Data", "Grid");
			// The Epic mode's types: the epic map's (BelroTo.Mod/Maps/epic).
			Directory.CreateDirectory(grid);
			File.Copy(Path.Combine(EngineFixture.Repository(), "BelroTo.Mod", "Maps", "epic", "Data", "Grid", "resources_export.json"), Path.Combine(grid, "resources_export.json"), true);
			if (File.Exists(map)) return;
			var blank = new MapFile();
			blank.LoadBlank();
			blank.Props.Add(new MapProp { Blueprint = spawn, Transform = Transform.Identity });
			blank.Save(map);
		}
	}
}
