using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Reflection;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds;
using BelroTo.Common.Battlegrounds.Models;
using BelroTo.Mod;
using BelroTo.Mod.GameModes.Barracks;
using BelroTo.Mod.Systems.Barracks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BelroTo.Tests
{
	/// <summary>The barracks jobs against a stand-in with fresh state for each test: its catalogue (a sword,
	/// shop items, a perk) and a new character's start (points, currency, a chest, a title, a finished quest).</summary>
	[Collection("Engine")]
	public class BarracksTests : IDisposable
	{
		/// <summary>The stand-in's own catalog (the client keeps the first master data it gets in a run) and
		/// a new character's start.</summary>
		static string Catalog([CallerFilePath] string source = null)
		{
			var catalog = JObject.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(source), "..", "..", "..", "stubs", "MasterServer", "catalog.json")));
			catalog["Character"] = JObject.Parse(@"{ ""Points"": { ""Stat"": 3, ""Skill"": 6, ""Currency"": 100, ""CommonChests"": 1 },
				""Titles"": [ { ""Id"": 1, ""Type"": ""Suffix"", ""Text"": ""the Brave"" } ] }");
			catalog["Quests"] = JArray.Parse(@"[ { ""QuestId"": 7, ""QuestType"": ""BlitzTheBots"", ""Difficulty"": 0, ""ObjectiveProgress"": [ 3, 5 ] } ]");
			return catalog.ToString();
		}

		readonly EngineFixture _engine;
		MasterServerFixture _master;
		readonly Gamemode _before = BelroTo.Mod.BelroTo.Game;
		readonly string _cwd = Environment.CurrentDirectory;

		public BarracksTests(EngineFixture engine)
		{
			_engine = engine;
			_master = new MasterServerFixture(Catalog());
		}

		public void Dispose()
		{
			_master.Dispose();
			Environment.CurrentDirectory = _cwd;
			// the barracks window's frames need a game mode: without one before, the plain development mode
			Gamemode.SwitchGamemode(_before?.GetType() ?? typeof(Development), true);
		}

		[Fact]
		public void SignedInBarracksLoadsItsInitialData()
		{
			var barracks = Open();
			Assert.Equal(Sdk.Internals.Engine.SteamName, barracks.Characters.General.Name);
			Assert.Equal(100, barracks.Characters.Points.Currency);
			Assert.Contains(barracks.MasterData.Unlockables, u => u.Id == 10);
		}

		[Fact]
		public void SavedAppearanceIsKeptForTheCharacter()
		{
			var c = Open().Characters;
			c.SetMorph(new byte[] { 1, 2, 3 }, new List<string> { "beard" });
			Assert.True(MasterServerFixture.Until(_engine, () => c.General.Morph == Convert.ToBase64String(new byte[] { 1, 2, 3 })), Error());
			Assert.Equal(new[] { "beard" }, c.General.VisualFeatures);
		}

		[Fact]
		public void SelectedTitleIsKept()
		{
			var c = Open().Characters;
			c.SetTitle(c.General.Titles.Single());
			Assert.True(MasterServerFixture.Until(_engine, () => c.General.SelectedTitle?.Text == "the Brave"), Error());
		}

		[Fact]
		public void LevelingChangesetIsSavedAndReadBack()
		{
			var barracks = Open();
			var c = barracks.Characters;
			// the character screen's respec panel: a leveling model over the character, applied with its changeset
			var leveling = new CharacterLevelingModel(barracks.MasterData.Perks.ToList())
			{
				CurrentPoints = c.Points, CurrentStats = c.Stats, CurrentSkills = c.Skills, CurrentPerks = c.General.Perks
			};
			leveling.ChangeHealthStat(1);
			leveling.ChangeMeleeSkill(1);
			leveling.BuyPerk(CharacterPerk.Parry);
			Assert.True(leveling.Valid);
			var expected = new { leveling.NewStats.Health, leveling.NewSkills.Melee, leveling.NewPoints.Stat, leveling.NewPoints.Skill };
			c.ApplyLevelingChangeset(leveling.Changeset);
			Assert.True(MasterServerFixture.Until(_engine, () => c.General.Perks.Contains(CharacterPerk.Parry)), Error());
			Assert.Equal(expected, new { c.Stats.Health, c.Skills.Melee, c.Points.Stat, c.Points.Skill });
		}

		[Fact]
		public void UnequippedAndEquippedSwordFollowsTheSlot()
		{
			var items = Open().Items;
			var slot = items.Equipment[EquipmentSlot.MainHand];
			var sword = slot.Item;
			Assert.NotNull(sword);
			items.Unequip(sword);
			Assert.True(MasterServerFixture.Until(_engine, () => slot.Item == null), Error());
			items.Equip(sword);
			Assert.True(MasterServerFixture.Until(_engine, () => slot.Item == sword), Error());
		}

		[Fact]
		public void BoughtItemIsOwnedAndSoldBack()
		{
			var shop = Open().Shop;
			var item = ShopItem(shop, 10);
			Assert.Equal(40, item.Cost);
			shop.BuyItem(item);
			Assert.True(MasterServerFixture.Until(_engine, () => item.Owned), Error());
			shop.SellItem(item);
			Assert.True(MasterServerFixture.Until(_engine, () => !item.Owned), Error());
		}

		/// <summary>The loot chests screen's common chest, outside the barracks' own game mode (no character stand to
		/// open it beside): the rewards window shows the opened chest's rewards at once.</summary>
		[Fact]
		public void OpenedChestShowsItsRewards()
		{
			var chests = Online.StandIn.Field<LootChestsScreen>(Open(), "_lootChestScreen");
			var rewards = (LootNotification)Online.StandIn.Field<Sdk.Gui.Control>(chests, "_notification");
			Gamemode.SwitchGamemode(typeof(Development), true);
			Assert.False(rewards.Visible);
			chests.OnChestClicked(Rarity.Common);
			try
			{
				Assert.True(MasterServerFixture.Until(_engine, () => rewards.Visible), Error());
			}
			finally
			{
				rewards.HideScreen();
			}
		}

		/// <summary>Eleven awards of an item the catalogue lacks: the loot chests screen fills its ten lines.</summary>
		[Fact]
		public void MoreAwardsThanLinesOfAnUnknownItemFillTheLines()
		{
			var barracks = Open();
			barracks.Characters.SetAwardedItems(Enumerable.Range(0, 11).Select(i => new BelroTo.Common.Battlegrounds.Dto.AwardedItemDto { UnlockableItemId = 999, Reason = AwardReason.LOOTCHEST }).ToList());

			var lines = Online.StandIn.Field<List<Sdk.Gui.Label>>(Online.StandIn.Field<LootChestsScreen>(barracks, "_lootChestScreen"), "_recentItems");
			Assert.All(lines, l => Assert.EndsWith("received from a chest!", l.Text));
		}

		/// <summary>QUESTS: the finished quest's Claim Rewards.</summary>
		[Fact]
		public void ClaimedQuestIsStored()
		{
			var barracks = Open();
			Click(Controls(Online.StandIn.Field<Sdk.Gui.Control>(barracks, "_questsScreen")).Single(c => c.Text == "Claim Rewards"));
			Assert.True(MasterServerFixture.Until(_engine, () => Stored().Contains("\"RewardsClaimed\":true")), Error());
			string Stored()
			{
				using (var web = new WebClient())
					return web.DownloadString(_master.Address + "/api/Battlegrounds/Quest/GetPlayerQuests/" + barracks.Characters.General.Id);
			}
		}

		/// <summary>A daily quest at two difficulties: both are kept and their type is tracked.</summary>
		[Fact]
		public void QuestsOfOneTypeAtTwoDifficultiesAreTracked()
		{
			var catalog = JObject.Parse(Catalog());
			catalog["Quests"] = JArray.Parse(@"[ { ""QuestId"": 8, ""QuestType"": ""OneHandMaster"", ""Difficulty"": 0, ""ObjectiveProgress"": [ 0, 0 ] },
				{ ""QuestId"": 9, ""QuestType"": ""OneHandMaster"", ""Difficulty"": 1, ""ObjectiveProgress"": [ 0, 0 ] } ]");
			_master.Dispose();
			_master = new MasterServerFixture(catalog.ToString());
			var quests = Open().QuestManager;
			Assert.Equal(2, quests.Quests.Count);
			Assert.True(quests.TrackedQuests[BelroTo.Common.Common.QuestType.OneHandMaster]);
		}

		// what the client shows when the stand-in refuses: the reply's text, on the barracks' error banner
		[Fact]
		public void RefusedCharacterActionShowsTheReply()
		{
			var c = Open().Characters;
			c.ApplyRespecItem();
			Assert.True(MasterServerFixture.Until(_engine, () => Error() == "No respec item left"), Error());
		}

		[Fact]
		public void FailedSignInShowsWhy()
		{
			Open();
			var port = _master.Address;
			_master.Dispose(); // nothing listens there now
			MasterServerFixture.PointModAt(port);
			Assert.Equal(Mod.Systems.Account.AuthenticationStatus.AuthenticationFailed, MasterServerFixture.SignIn(_engine));
			Assert.StartsWith("Could not connect to the master server.", Error());
		}

		[Fact]
		public void SignInSendsTheSessionTicket()
		{
			Open();
			var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			MasterServerFixture.PointModAt("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
			Mod.Systems.Account.AccountSystem.Instance.Authenticate();
			var accept = listener.AcceptTcpClientAsync();
			Assert.True(accept.Wait(10000));
			using (var client = accept.Result)
				Assert.Matches("^GET /api/account/Authenticate/\\d+\\?name=[^&]*&ticket=[0-9a-f]+ ", new StreamReader(client.GetStream()).ReadLine());
			listener.Stop();
			MasterServerFixture.Until(_engine, () => !Mod.Systems.Account.AccountSystem.Instance.IsAuthenticating);
		}

		/// <summary>The shop's entry for a catalogue item. Each test loads the barracks again, so the shop lists the
		/// catalogue again; an owned item is matched to the catalogue's first entry of its id.</summary>
		static ShopModel.ItemModel ShopItem(ShopModel shop, long id) =>
			shop.Items.Last(i => i.MasterDataItem == shop.MasterData.Unlockables.First(u => u.Id == id));

		/// <summary>The barracks' error banner, while it shows.</summary>
		static string Error()
		{
			var label = (Sdk.Gui.Label)typeof(BarracksSystem).GetField("_error", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(My.Barracks);
			return label.Visible ? label.Text : null;
		}

		/// <summary>A run folder holding the repository's Mods/BelroTo/Data.</summary>
		static string RunFolder([CallerFilePath] string source = null)
		{
			string run = Path.Combine(Path.GetTempPath(), "BelroTo.Tests.Barracks"), from = Path.Combine(Path.GetDirectoryName(source), "..", "..", "..", "BelroTo.Mod", "Data");
			foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
			{
				var to = Path.Combine(run, "Mods", "BelroTo", "Data", file.Substring(from.Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(file, to, true);
			}
			return run;
		}

		/// <summary>Signs in to this test's stand-in and waits for the barracks' initial data.</summary>
		internal BarracksSystem Open()
		{
			// the mod reads Mods/BelroTo/Data under the current directory (the morph sliders, the item data)
			Environment.CurrentDirectory = RunFolder();
			// a game mode starts its ambience (Init's sound step)
			Start.ClientModesTests.ClientSound();
			// Play enters the barracks (BarracksGameMode.EnterBarracks): the barracks mode and the item data
			Gamemode.SwitchGamemode(typeof(BarracksGameMode), true);
			My.HACK_Items = new Items();
			MasterServerFixture.PointModAt(_master.Address);
			var barracks = My.Barracks;
			// a battle mode's quest log (QuestSideLog) stays subscribed to the barracks' quests after its mode ended
			if (QuestSideLog.I != null)
			{
				barracks.QuestManager.OnQuestsUpdated -= QuestSideLog.I.UpdateQuests;
				barracks.QuestManager.OnQuestVisibilityChanged -= QuestSideLog.I.UpdateQuests;
			}
			typeof(CharactersModel).GetProperty(nameof(CharactersModel.Initialized)).SetValue(barracks.Characters, false);
			Assert.Equal(Mod.Systems.Account.AuthenticationStatus.Authenticated, MasterServerFixture.SignIn(_engine));
			Assert.True(MasterServerFixture.Until(_engine, () => barracks.Characters.Initialized), _master.Log);
			return barracks;
		}

		/// <summary>CHARACTER's respec button, Melee's +, its Parry perk (both shown inside the skill's row, where a
		/// click reaches them), then Apply. Each sign-in builds the respec panel's controls again: its last content holds
		/// the ones bound to the current character.</summary>
		[Fact]
		public void SkillAndPerkRaisedOnTheRespecPanelAreSaved()
		{
			var barracks = Open();
			var screen = Online.StandIn.Field<Sdk.Gui.Control>(barracks, "_characterScreen");
			Click(Online.StandIn.Field<Sdk.Gui.Control>(Online.StandIn.Field<object>(screen, "_sheet"), "_respec"));
			var respec = Online.StandIn.Field<Sdk.Gui.Control>(screen, "_respec");
			// a client signs in once: the earlier sign-ins' content (4 children each) leaves the panel
			foreach (var earlier in respec.Children.Take(respec.Children.Count - 4).ToList())
				respec.Children.Remove(earlier);
			var melee = Online.StandIn.Field<Sdk.Gui.Control>(respec, "_content").Children
				.Single(c => c.GetType().Name == "RespecSkillControl" && Online.StandIn.Field<CharacterSkill>(c, "_skill") == CharacterSkill.Melee);
			var plus = Online.StandIn.Field<Sdk.Gui.Control>(Online.StandIn.Field<object>(melee, "_pointsControl"), "_increase");
			var parry = Controls(melee).OfType<Sdk.Gui.CheckBox>().First();
			_engine.Frame();
			Assert.True(Inside(plus, melee) && Inside(parry, melee));
			Click(plus);
			Click(parry);
			Click(Online.StandIn.Field<Sdk.Gui.Control>(respec, "_actionApply"));
			var c = barracks.Characters;
			Assert.True(MasterServerFixture.Until(_engine, () => c.General.Perks.Contains(CharacterPerk.Parry)), Error());
			Assert.Equal(2, c.Skills.Melee);
		}

		/// <summary>GEAR: the head slot, the hat in the list, EQUIP, then UNEQUIP.</summary>
		[Fact]
		public void HatIsEquippedAndUnequippedOnTheGearScreen()
		{
			var barracks = Open();
			var gear = Online.StandIn.Field<Sdk.Gui.Control>(barracks, "_gearScreen");
			var slot = barracks.Items.Equipment[EquipmentSlot.Head];
			Click(Online.StandIn.Field<Sdk.Gui.Control>(Online.StandIn.Field<object>(gear, "_equipment"), "_slotHead"));
			Click(Controls(Online.StandIn.Field<Sdk.Gui.Control>(gear, "_inventory")).Single(c => (c.Tag as ItemsModel.ItemModel)?.Name == "Straw hat"));
			var details = Online.StandIn.Field<object>(gear, "_itemDetails");
			Click(Online.StandIn.Field<Sdk.Gui.Control>(details, "_equip"));
			Assert.True(MasterServerFixture.Until(_engine, () => slot.Item?.Name == "Straw hat"), Error());
			Click(Online.StandIn.Field<Sdk.Gui.Control>(details, "_unequip"));
			Assert.True(MasterServerFixture.Until(_engine, () => slot.Item == null), Error());
		}

		/// <summary>SHOP (open at the catalog's quest progression), a tile, then its BUY and SELL button.</summary>
		[Fact]
		public void ShopScreenBuysAndSellsTheSelectedItem()
		{
			var barracks = Open();
			var action = ShopTile(barracks, 10);
			var item = ShopItem(barracks.Shop, 10);
			Click(action);
			Assert.True(MasterServerFixture.Until(_engine, () => item.Owned), Error());
			Click(action);
			Assert.True(MasterServerFixture.Until(_engine, () => !item.Owned), Error());
			Assert.Equal(80, barracks.Characters.Points.Currency);
		}

		[Fact]
		public void ShopScreenRefusesAnItemDearerThanTheCurrency()
		{
			var action = ShopTile(Open(), 11);
			Assert.Equal("BUY (500c)", action.Text);
			Assert.False(action.Enabled);
		}

		/// <summary>CHARACTER's Appearance, then Random and Done; Done outside the barracks' own game mode (no
		/// character stand to dress again).</summary>
		[Fact]
		public void RandomAppearanceIsSavedWithDone()
		{
			var barracks = Open();
			Click(Online.StandIn.Field<Sdk.Gui.Control>(Online.StandIn.Field<object>(Online.StandIn.Field<object>(barracks, "_characterScreen"), "_sheet"), "_appearance"));
			var buttons = Controls(Online.StandIn.Field<Sdk.Gui.Control>(barracks, "_appearanceScreen")).OfType<Sdk.Gui.Button>().ToList();
			Click(buttons.Last(b => b.Text == "Random"));
			Gamemode.SwitchGamemode(typeof(Development), true);
			Click(buttons.Last(b => b.Text == "Done"));
			Assert.True(MasterServerFixture.Until(_engine, () => !string.IsNullOrEmpty(barracks.Characters.General.Morph)), Error());
		}

		/// <summary>The appearance editor made for a character whose saved beard is its category's second option (face
		/// features with a beard to choose, its model path left empty as the stand-in has no art; the shipped ones hold
		/// only None): its slider shows that beard.</summary>
		[Fact]
		public void AppearanceOfACharacterWithASavedBeardShowsIt()
		{
			var c = Open().Characters;
			c.SetMorph(new byte[] { 1, 2, 3 }, new List<string> { "Full" });
			Assert.True(MasterServerFixture.Until(_engine, () => c.General.VisualFeatures?.Contains("Full") == true), Error());
			var features = BodyMorphData.FaceFeatures;
			BodyMorphData.FaceFeatures = new Dictionary<string, Dictionary<string, string>>
			{
				["Hair"] = new Dictionary<string, string> { ["None"] = "" },
				["Beard"] = new Dictionary<string, string> { ["None"] = "", ["Full"] = "" },
				["Moustache"] = new Dictionary<string, string> { ["None"] = "" }
			};
			try
			{
				var screen = new AppearanceScreen { DataSource = c };
				Assert.Equal(1, Online.StandIn.Field<Dictionary<string, Sdk.Gui.Slider>>(screen, "featuresSliders")["Beard"].Value);
			}
			finally
			{
				BodyMorphData.FaceFeatures = features;
			}
		}

		/// <summary>The top bar's SHOP greyed, as the barracks greys it until the quest progression opens the shop, then
		/// the bar's next update, which builds its buttons again.</summary>
		[Fact]
		public void GreyedTopBarOptionStaysGreyedWhenTheBarUpdates()
		{
			var menu = Online.StandIn.Field<Mod.Gui1.Controls.Navigation.TopMenuBar>(Open(), "_menu");
			menu.SetOptionGreyed("shop", true);
			menu.ForceUpdateActions();
			Assert.Equal(new Sdk.Color(100, 100, 100, 100).Value, menu.actualPanel.Children.Single(c => "shop".Equals(c.Tag)).ForeColor.Value);
		}

		/// <summary>The SHOP button's action, a click on the catalogue item's tile; returns the details' BUY/SELL button.</summary>
		static Sdk.Gui.Control ShopTile(BarracksSystem barracks, long id)
		{
			var screen = Online.StandIn.Field<Sdk.Gui.Control>(barracks, "_shopScreen");
			screen.Visible = false;
			Online.StandIn.Call(barracks, "MenuAction", barracks, "shop");
			Assert.True(screen.Visible);
			var item = ShopItem(barracks.Shop, id);
			var tile = Controls(screen).OfType<SelectableModelBoxControl>().Single(t => Online.StandIn.Field<object>(t, "Item") == item);
			((Delegate)typeof(Sdk.Gui.Control).GetField("MouseClick", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tile)).DynamicInvoke(tile, null);
			return Online.StandIn.Field<Sdk.Gui.Control>(Online.StandIn.Field<object>(screen, "_details"), "_action");
		}

		static void Click(Sdk.Gui.Control control) => Online.StandIn.Call(control, "OnClick");

		/// <summary>Whether a control's widget lies within another's on the engine's screen.</summary>
		static bool Inside(Sdk.Gui.Control inner, Sdk.Gui.Control outer)
		{
			Sdk.Internals.Vector2 a = inner.ControlContainer.ScreenPosition, b = outer.ControlContainer.ScreenPosition;
			return a.X >= b.X && a.Y >= b.Y && a.X + inner.Width <= b.X + outer.Width && a.Y + inner.Height <= b.Y + outer.Height;
		}

		static IEnumerable<Sdk.Gui.Control> Controls(Sdk.Gui.Control control) => control.Children.SelectMany(c => new[] { c }.Concat(Controls(c)));
	}
}
