// The HUD pieces the modes build on a client, each made as a mode makes it, in a client's local
// server (the development mode on a blank map), and fed what the mode or the server feeds it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using BelroTo.Common.Common;
using BelroTo.Mod;
using BelroTo.Mod.Battlegrounds.Logic.Commands;
using BelroTo.Mod.Gui1.Controls.Hud;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Xunit;
using Network = BelroTo.Sdk.Internals.Network.Network;

namespace BelroTo.Tests.Modes
{
	[Collection("Engine")]
	public class HudTests : IDisposable
	{
		readonly EngineFixture _engine;
		readonly ModeRun _run;
		readonly Gamemode _mode;

		public HudTests(EngineFixture engine)
		{
			_engine = engine;
			_run = new ModeRun(engine, "development", false, "dev");
			_mode = global::BelroTo.Mod.BelroTo.Game;
		}

		public void Dispose() => _run.Dispose();

		[Fact]
		public void AKillShowsTheKillerAndTheVictim()
		{
			_mode.KillMessagesManager = new KillMessagesManager();
			var killer = Fighter("Alice");
			var victim = Fighter("Bob", 2);

			_mode.AgentHit(victim, killer, 100, true);
			_run.Frames(1);

			var texts = Texts(_mode.NewGui.Children.OfType<KillMessages>().Single()).ToList();
			// The names carry their team colours' tokens.
			Assert.Contains(texts, t => t != null && t.Contains("Alice"));
			Assert.Contains("  KILLED  ", texts);
			Assert.Contains(texts, t => t != null && t.Contains("Bob") && t.EndsWith("!"));
		}

		[Fact]
		public void TheScoreboardListsEachActiveTeamsPlayersWithTheirKills()
		{
			_mode.Scoreboard = new GenericScoreboard();
			var alice = Fighter("Alice").GetPlayerData<PlayerData>();
			alice.Kills = 3;

			_mode.Scoreboard.PermanentlyVisible = true;
			_run.Frames(1);

			var board = _mode.Scoreboard.ScoreboardScreen;
			Assert.True(board.Visible);
			var player = board.DataSource.Teams.SelectMany(t => t.Players).Single();
			Assert.Equal(("Alice", 3), (player.Name, player.Kills));
		}

		[Fact]
		public void AVoteStartedByTheServerShowsItsQuestion()
		{
			_mode.VotingSystem = new VotingSystem();
			var start = VotingSystem.InitiateVotingClient;
			Set(start, "_ongoingVoteIdClient", 1);
			Set(start, "_targetPlayerId", -1);
			Set(start, "_reason", VotingReason.Rebalance);
			start.OnMessageReceived(null, NetmsgConnection.Client);

			var panel = _mode.VotingSystem.VotingPanel;
			Assert.True(panel.Visible);
			Assert.Contains($"Teams unbalanced, switch for {VotingSystem.VoluntarySwitchXpBonus} XP?", Texts(panel));
			Assert.Contains("YES: 0   NO: 0", Texts(panel));
		}

		[Fact]
		public void AChatLineTypedAndEnteredIsShownWithItsSender()
		{
			_mode.IngameChatModular = new IngameChatModular();
			Network.MyPlayer.Get<PlayerData>().Name = "Alice";
			_run.Frames(1);
			var chat = _mode.IngameChatModular.ChatPanel;
			Assert.Contains(chat, _mode.NewGui.Children);

			chat.Focus();
			var input = (TextBox)typeof(ChatPanel).GetField("_inputField", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(chat);
			input.Text = "hello  there";
			typeof(Control).GetMethod("HandleKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(input, new object[] { KeyCode.Enter });
			_run.Frames(1);

			var lines = (System.Collections.IList)Items(chat);
			object line = lines[lines.Count - 1];
			Assert.EndsWith(" hello there", Member(line, "Message"));
			Assert.Contains("Alice", Member(line, "Name"));
		}

		[Fact]
		public void AMessageForThePlayerIsShownOnTheMessagesPanel()
		{
			_mode.GeneralClientMessages = new GeneralClientMessages();
			GeneralClientMessages.AddMessage("You've lost a duel.", GuiColor.White);

			var panel = (TemporaryMessagesPanel)typeof(GeneralClientMessages).GetField("_messagesPanel", BindingFlags.NonPublic | BindingFlags.Instance)
				.GetValue(_mode.GeneralClientMessages);
			var labels = (List<GuiLabel>)typeof(TemporaryMessagesPanel).GetField("_labels", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel);
			Assert.Equal("You've lost a duel.", labels[0].Text);
		}

		// The progress-point bar outside SequentialBattle (which alone makes its score and troop labels).
		[Fact]
		public void TheProgressPointBarOutsideSequentialBattleShowsTheScoreOnItsBar()
		{
			var bar = new ProgressPointScoreBar { ScoreToWin = 300, Team1Score = 150, Team1Troops = 20 };

			Assert.Equal(0.5f, bar.Team1Progress);
		}

		// The Count of Epic's order editors (a numeric input element of the old GUI) emptied, then read as the order is saved.
		[Fact]
		public void AnEmptiedCountFieldReadsAsZero() =>
			Assert.Equal(0, new GuiInputElement<int>(LayoutDirection.Horizontal, "Count: ", "").Value);

		[DllImport("enginestandin")] static extern void enginestandin_input(int npressed, int[] pressed, int nraised, int[] raised, float x, float y);

		[Fact]
		public void AFastEmoteKeyWithNoEmoteLoadedForItDoesNothing()
		{
			// The emote shortcuts as the battlegrounds modes make them on a client; the shipped
			// Data/Emotes/emoteCommands.json loads no emote. The shortcut key held, then Wave's key with it.
			_mode.EmoteCommands = new EmoteCommands();
			int shortcut = (int)EmoteCommandInputConfig.Bindings[EmoteCommandsAction.Shortcut_Key];
			int wave = (int)EmoteCommandInputConfig.Bindings[EmoteCommandsAction.Wave];
			try
			{
				enginestandin_input(1, new[] { shortcut }, 0, new int[0], 960, 540);
				_run.Frames(2);
				enginestandin_input(2, new[] { shortcut, wave }, 0, new int[0], 960, 540);
				_run.Frames(1);

				Assert.False(_mode.EmoteCommands.Open);
			}
			finally
			{
				enginestandin_input(0, new int[0], 2, new[] { shortcut, wave }, 960, 540);
				_run.Frames(1);
				enginestandin_input(0, new int[0], 0, new int[0], 960, 540);
			}
		}

		// A fighter of the given team, as a mode's spawn makes it: an agent with its agent data and player data.
		Agent Fighter(string name, int team = 1)
		{
			var agent = SuperKludge.SpawnFighter(Transform.Identity);
			agent.CreateAndGet<HumanAgentData>().PlayerData = new PlayerData { Name = name, Team = _mode.Teams[team] };
			return agent;
		}

		static IEnumerable<string> Texts(Control control) =>
			control.Children.Select(c => c.Text).Concat(control.Children.SelectMany(Texts));

		static object Items(ChatPanel chat)
		{
			object list = typeof(ChatPanel).GetField("_listMessages", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(chat);
			return list.GetType().GetProperty("Items").GetValue(list);
		}

		static string Member(object o, string name) =>
			(string)(o.GetType().GetProperty(name)?.GetValue(o) ?? o.GetType().GetField(name).GetValue(o));

		static void Set(AbstractNetmsgAction message, string element, object value)
		{
			object e = message.GetType().GetField(element, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(message);
			e.GetType().GetProperty("Value").SetValue(e, value);
		}
	}
}
