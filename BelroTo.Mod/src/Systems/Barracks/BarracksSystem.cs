/*
 * Keeps one lazily built instance that owns the barracks window. It builds every screen, loads the
 * player's data from the master server once the account is authenticated, and turns top-menu
 * actions into screen switches. Init creates the models and GUI and wires up the authentication
 * handlers. A successful authentication leads to LoadInitialData, whose response fills the models
 * and rebuilds the menu. Show refreshes data through LoadPartialData before opening the window.
 * The per-frame handler expires the error banner, polls the squad, greys menu options and retries
 * authentication after the delay that the failure handler sets. Left-button drags on the
 * character, gear and shop screens become RotateCharacter events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using BelroTo.Common;
using BelroTo.Common.Common;
using BelroTo.Common.Battlegrounds;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.Gui1;
using BelroTo.Mod.Gui1.Controls;
using BelroTo.Mod.Gui1.Controls.Navigation;
using BelroTo.Mod.GameModes.Barracks;
using BelroTo.Mod.GameModes.StrategicMap;
using BelroTo.Mod.Systems.Account;
using BelroTo.Mod.Systems.BattleScheduler;
using BelroTo.Mod.Systems.Clan;
using BelroTo.Mod.Utils;
using static BelroTo.Mod.Utils.MasterServer;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Color = BelroTo.Sdk.Color;
using Game = BelroTo.Sdk.Internals.Game;

namespace BelroTo.Mod.Systems.Barracks
{
	/// <summary>
	/// The constructor is private, so the only instance is the one that Instance creates.
	/// </summary>
	class BarracksSystem
	{
		private static BarracksSystem _instance;

		private Window _window;

		private GuiManager _gui;

		/// <summary>
		/// True whenever the loot chest screen is hidden, so animations are allowed only while that
		/// screen is shown.
		/// </summary>
		public bool SupressAnimations => !_lootChestScreen.Visible;
		/// <summary>
		/// While set, HandleGuiKeyDown ignores Escape, so the player cannot leave the barracks with
		/// that key.
		/// </summary>
		public bool SupressBarracksOpenning;

		public MasterDataModel MasterData { get; private set; }
		public CharactersModel Characters { get; private set; }
		public ItemsModel Items { get; private set; }
		public ShopModel Shop { get; private set; }
		public SquadModel Squad { get; private set; }
		public QuestManager QuestManager;

		private NotificationScreen _notificationScreen;
		private MatchMakingScreen _matchMakingScreen;
		private EpicBattlesScreen _epicBattlesScreen;
		private TopMenuBar _menu;
		private CharacterScreen _characterScreen;
		private LootChestsScreen _lootChestScreen;
		private GearScreen _gearScreen;
		private ShopScreen _shopScreen;
		private HallOfFameScreen _hallOfFameScreen;
		private AppearanceScreen _appearanceScreen;
		private StatsScreen _statsScreen;
		private QuestsScreen _questsScreen;
		private SquadScreen _squadScreen;
		private SquadMatchmakingPopupControl _squadMatchmakingPopup;
		private Label _error;
		/// <summary>
		/// The Engine.Time at which the frame handler hides the error label. ShowError pushes it
		/// forward and HideError pulls it back to the present.
		/// </summary>
		private double _errorHideAt;
		/// <summary>
		/// The earliest Engine.Time at which the frame handler may call Authenticate again.
		/// Starting at zero lets the first frame try at once.
		/// </summary>
		private double _nextAuthCheck;
		/// <summary>
		/// Counts consecutive authentication failures to choose the retry delay. It is reset to
		/// zero on success.
		/// </summary>
		private int _failedAuthChecksInARow;
		
		/// <summary>
		/// True only between a left-button press and its release, the mouse leaving the screen, or
		/// the screen being hidden.
		/// </summary>
		private bool _rotateActive;
		private Point _rotateLastMousePos;
		
		/// <summary>
		/// The number of seconds UpdateSquad waits between squad update requests.
		/// </summary>
		private const double SquadUpdateDelay = 5;
		private double _squadLastUpdated = 0;
		/// <summary>
		/// A one-shot flag set by ShowBattlesScreen and cleared when ShowScreen("battles") reads
		/// it.
		/// </summary>
		private bool forceBattlesRefresh = false;

		public ClanViewController ClanController;
		public BattleSchedulerController BattleSchedulerController;
		public ContributeToChestController ContributeController;
		/// <summary>
		/// Set just before the shop screen is shown: to All from the menu, or to the caller's
		/// category from ShowShopScreen.
		/// </summary>
		public static ShopScreen.ShopFilterCatagory ShopFilter;

		/// <summary>
		/// Assumed true until initial or partial data replaces it.
		/// </summary>
		public bool HasCompletedTutorial = true;
		/// <summary>
		/// Stays at -2 until server data arrives. The frame handler greys the shop for -2 and for 0
		/// through 2, so 1 greys it while 3 or -1 leaves it enabled.
		/// </summary>
		public int QuestProgress = -2;
		public List<UnlockableItemDto> UnlockableItems = new List<UnlockableItemDto>();
		public bool LookingForBattle;

		private BarracksSystem()
		{
		}

		/// <summary>
		/// The first read builds the instance and runs Init. That builds the whole GUI and, if the
		/// account is already authenticated, starts loading data.
		/// </summary>
		public static BarracksSystem Instance
		{
			get
			{
				if (_instance != null)
				{
					return _instance;
				}

				_instance = new BarracksSystem();

				_instance.Init();

				return _instance;
			}
		}

		public static bool HasInstance => _instance != null;

		public void Show(string error = "")
		{
			// Does nothing until initial data has initialized Characters. After that, every open
			// fetches fresh partial data.
			LoadPartialData();
			
			// Rebuilt on each open because IsIngame may have changed, and it decides between FIGHT
			// and the back-to-game or main-menu action.
			InitMenuOptions();

			_characterScreen.HideToolTips();
			
			if (_matchMakingScreen != null)
			{
				_matchMakingScreen.Visible = false;
			}
			
			if (!string.IsNullOrEmpty(error))
			{
				ShowError(error);
			}

			// Inside a match the barracks overlays the game, so the background is half-transparent
			// black rather than clear.
			if (IsIngame)
			{
				_gui.BackColor = Color.Black.Alpha(128);
			}
			else
			{
				_gui.BackColor = Color.Transparent;
			}
			
			_window.Open();
		}

		public void Hide()
		{
			_shopScreen.Visible = false;

			if (IsIngame)
			{
				// Leaving the barracks during a match asks the game server for an update and
				// closes the battleground menu at the end of the frame.
				BattlegroundsNetworkMessages.RequestUpdate.SendToServer();

				if (BelroTo.Game.IngameMenu is BattlegroundsMenu bm)
				{
					bm.HideMenuEndFrame();
				}
			}

			_window.Close();
			// Closed fires only after the window has closed.
			Closed?.Invoke();
		}

		public event VoidEventHandler Closed;
		public event EventHandler<float> RotateCharacter;

		/// <summary>
		/// The models are created before CreateGui because CreateGui binds screen data sources to
		/// them. If the account is already authenticated, the handler is called directly, since no
		/// AuthenticationChanged event will come for that state.
		/// </summary>
		private void Init()
		{
			_window = new Window
			{
				BackgroundTint = Color.Transparent.Value,
				IsSolid = false
			};

			_gui = new GuiManager(_window, true);
			// Every button click in this GUI plays a sound through the sound system.
			_gui.OnButtonClickedHACK += SoundSystem.PlaySoundEvent;
			_gui.KeyDown += HandleGuiKeyDown;
			_window.Frame += HandleWindowFrame;
			QuestManager = new QuestManager();

			MasterData = new MasterDataModel();
			Characters = new CharactersModel(My.MasterServer, MasterData);
			Items = new ItemsModel(My.MasterServer, MasterData);
			Shop = new ShopModel(My.MasterServer, MasterData, Characters, Items);
			Squad = new SquadModel();

			CreateGui();

			Characters.CommunicationFailed += CharactersCommunicationFailed;
			Items.CommunicationFailed += ItemsCommunicationFailed;
			Shop.CommunicationFailed += ShopCommunicationFailed;

			My.Account.AuthenticationChanged += AccountAuthenticationChanged;

			if (My.Account.IsAuthenticated)
			{
				AccountAuthenticationChanged();
			}
		}

		public void OnRetirement()
		{
		}

		private void HandleWindowFrame(float time)
		{
			if (_error.Visible && _errorHideAt <= Engine.Time)
			{
				_error.Visible = false;
			}

			// The squad is polled only while the barracks window is on top.
			if (_window.OnTop)
			{
				UpdateSquad();
			}
			
			_menu.SetOptionGreyed("joinfight", !IsEquippedToFight());
			// Because && binds tighter than ||, this greys the shop when QuestProgress is from 0
			// to 2, or when it is exactly -2.
			_menu.SetOptionGreyed("shop", QuestProgress < 3 && QuestProgress >= 0 || QuestProgress == -2);

			// Retries authentication once _nextAuthCheck has passed, and only while no attempt is
			// already running.
			if (!My.Account.IsAuthenticated && !My.Account.IsAuthenticating && _nextAuthCheck <= Engine.Time)
			{
				My.Account.Authenticate();
			}
		}
		
		/// <summary>
		/// Runs only when the player has a squad and more than five seconds have passed. For
		/// example, with the last update at 100, time 104 does nothing and time 105.1 sends a
		/// request.
		/// </summary>
		private void UpdateSquad()
		{
			if(Squad.Squad != null && Engine.Time - _squadLastUpdated > SquadUpdateDelay)
			{
				// The timestamp is set before the request, so a slow or failed response still
				// counts toward the five-second wait.
				_squadLastUpdated = Engine.Time;
				My.MasterServer.Get("api/Squads/GetSquadUpdate", typeof(SquadDto), (task) => {
					if(task.Response.IsSuccessStatusCode)
					{
						var dto = (SquadDto)task.Data;
						
						Game.Message("Received update for squad: "+dto);
						
						Squad.UpdateWithSquadDto((SquadDto)task.Data);

						// A member who is not the leader and has not yet joined is connected to
						// the server assigned to the squad.
						if (dto != null && !dto.PlayerIsLeader && !dto.PlayerJoinedBattle && !string.IsNullOrWhiteSpace(dto.AssignedServer))
						{
							BelroTo.ConnectToServer(dto.AssignedServer);
						}
					}
				});
			}
		}

		/// <summary>
		/// Escape returns to the match when in game, or to the main menu otherwise.
		/// </summary>
		private void HandleGuiKeyDown(global::BelroTo.Sdk.Gui.Control sender, ControlKeyEventArgs e)
		{
			if(!SupressBarracksOpenning)
			{
				if(e.Key == KeyCode.Escape && IsIngame) 
				{
					MenuAction(this, "backtogame");
				}
				if (e.Key == KeyCode.Escape && !IsIngame)
				{
					MenuAction(this, "mainmenu");
				}
			}
		}

		public bool IsMatchmakingVisible()
		{
			// Needs both the matchmaking screen visible and the window on top. Either part being
			// null counts as false.
			return (_matchMakingScreen?.Visible ?? false) && (_gui?.Window?.OnTop ?? false);
		}

		private void CreateGui()
		{
			_gui.BackColor = Color.Transparent;
			
			_matchMakingScreen = new MatchMakingScreen
			{
				Visible = false
			};

			_epicBattlesScreen = new EpicBattlesScreen()
			{
				Visible = false
			};

			_notificationScreen = new NotificationScreen()
			{
				Visible = false
			};

			_menu = new TopMenuBar();
			_menu.Action += MenuAction;
			// Builds the menu only if Characters is already initialized. Otherwise it is built
			// later by LoadInitialData_HandleResponse and Show.
			InitMenuOptions();

			_hallOfFameScreen = new HallOfFameScreen()
			{
				Dock = DockStyle.Fill,
				Margin = new Padding(200, 50, 200, 150),
				Visible = false
			};

			_lootChestScreen = new LootChestsScreen(_gui)
			{
				Dock = DockStyle.Left,
				Margin = new Padding(50, 25, 50, 50),
				Visible = false
			};

			_characterScreen = new CharacterScreen
			{
				Dock = DockStyle.Fill,
				Margin = new Padding(50, 25, 50, 50),
				Visible = false
			};
			// The character, gear and shop screens share the same rotation handlers, so a drag on
			// any of them turns the character.
			_characterScreen.MouseDown += ScreenWithRotateMouseDown;
			_characterScreen.MouseMove += ScreenWithRotateMouseMove;
			_characterScreen.MouseUp += ScreenWithRotateMouseUp;
			_characterScreen.MouseLeave += ScreenWithRotateMouseLeave;
			_characterScreen.VisibleChanged += ScreenWithRotateVisibleChanged;

			_gearScreen = new GearScreen
			{
				Dock = DockStyle.Fill,
				Margin = new Padding(50, 25, 50, 50),
				Visible = false
			};
			_gearScreen.MouseDown += ScreenWithRotateMouseDown;
			_gearScreen.MouseMove += ScreenWithRotateMouseMove;
			_gearScreen.MouseUp += ScreenWithRotateMouseUp;
			_gearScreen.MouseLeave += ScreenWithRotateMouseLeave;
			_gearScreen.VisibleChanged += ScreenWithRotateVisibleChanged;

			_shopScreen = new ShopScreen
			{
				Dock = DockStyle.Fill,
				Margin = new Padding(50, 25, 50, 50),
				Visible = false
			};
			_shopScreen.MouseDown += ScreenWithRotateMouseDown;
			_shopScreen.MouseMove += ScreenWithRotateMouseMove;
			_shopScreen.MouseUp += ScreenWithRotateMouseUp;
			_shopScreen.MouseLeave += ScreenWithRotateMouseLeave;
			_shopScreen.VisibleChanged += ScreenWithRotateVisibleChanged;

			_appearanceScreen = new AppearanceScreen
			{
				Dock = DockStyle.Fill,
				Margin = new Padding(50, 25, 50, 50),
				Visible = false
			};

			_questsScreen = new QuestsScreen
			{
				Dock = DockStyle.Fill,
				Margin = new Padding(50, 25, 50, 50),
				Visible = false
			};

			_statsScreen = new StatsScreen
			{
				Dock = DockStyle.Fill,
				Margin = new Padding(50, 25, 50, 50),
				Visible = false
			};

			_squadScreen = new SquadScreen
			{
				Dock = DockStyle.Fill,
				Margin = new Padding(50, 25, 50, 50),
				Visible = false
			};
			
			_squadMatchmakingPopup = new SquadMatchmakingPopupControl()
			{
				Visible = false
			};

			_error = new Label
			{
				Font = Appearances.SongStd.Bold(29),
				ForeColor = Colors.LightRed,
				BackColor = Color.Black.Alpha(128),
				Size = new Size(Sdk.Internals.UI.Size.X, 60),
				Anchor = AnchorStyle.Top | AnchorStyle.Left | AnchorStyle.Right,
				TextSizing = Sdk.Internals.TextSizing.Shrink,
				Padding = new Padding(50, 0, 50, 0),
				Visible = false
			};

			// The error label is placed on its own, top-centred and 40 pixels down. The other
			// screens are added as one group.
			_gui.Add(_error, Alignment.TopCenter, new Padding(0, 40, 0, 0));

			_gui.Add(new Control[]
			{
				_menu,
				_notificationScreen,
				_matchMakingScreen,
				_characterScreen,
				_gearScreen,
				_shopScreen,
				_appearanceScreen,
				_statsScreen,
				_squadScreen,
				_epicBattlesScreen,
				_lootChestScreen,
				_questsScreen,
				_hallOfFameScreen
			});

			_gui.Add(_squadMatchmakingPopup, Alignment.BottomRight);

			_gui.MouseEnabled = true;

			// Screens read their state from the shared models, so data loaded into those models
			// appears on these screens.
			_characterScreen.DataSource = Characters;
			_appearanceScreen.DataSource = Characters;
			_gearScreen.DataSource = Items;
			_shopScreen.DataSource = Shop;
			_statsScreen.DataSource = Characters.Statistics;
			_squadScreen.DataSource = Squad;
			
			ClanController = new ClanViewController(_gui);
			BattleSchedulerController = new BattleSchedulerController(_gui);
			// The contribute controller reports through the clan controller's notification, so
			// ClanController must exist first.
			ContributeController = new ContributeToChestController(ClanController.notification.ShowNotification, _gui);

			// The character screen is the default view.
			ShowScreen("character");
		}

		private void AccountAuthenticationChanged()
		{
			// Other statuses, such as one still in progress, leave the error and retry state as
			// they are.
			if (My.Account.AuthenticationStatus == AuthenticationStatus.AuthenticationFailed)
			{
				AccountAuthenticationChanged_Failed();
			}
			else if (My.Account.AuthenticationStatus == AuthenticationStatus.Authenticated)
			{
				AccountAuthenticationChanged_Success();
			}
		}

		private void AccountAuthenticationChanged_Failed()
		{
			// If the configured master address points at the old servers host, one fixed hint
			// replaces the reason-specific messages.
			if (ManualConfig.MyConfig.MasterAddress.Contains("master.legacyhost.example"))
			{
				ShowError("Trying to connect to old servers, please add custom \"--master <hostaddress>\" command line for alternative server.   Visit the OKAM Discord server for more information.");
			}
			else
			{
				switch (My.Account.AuthenticationFailedReason)
				{
					case AuthenticationFailedReason.CouldNotGetSteamSessionTicket:
						// Authentication errors have no prefix and stay visible for 120 seconds
						// rather than the default 20.
						ShowError("Failed to generate a steam session ticket. If the problem persists restart steam and the game.", false, 120);
						break;
					case AuthenticationFailedReason.Unknown:
						ShowError("Authentication failed for unknown reason.", false, 120);
						break;
					case AuthenticationFailedReason.RequestTimeout:
						ShowError("Could not connect to the master server. Please make sure the game is not blocked from making outgoing connections by a firewall or security software on your PC.", false, 120);
						break;
					case AuthenticationFailedReason.RequestFailed:
						ShowError("Authentication failed. " + My.Account.AuthenticationFailedResponseData, false, 120);
						break;
					case AuthenticationFailedReason.RequestBlocked:
						ShowError("Authentication failed because a security software on your PC blocks the connection. Please make sure to whitelist connections to " + ManualConfig.MyConfig.MasterAddress, false, 120);
						break;
					default:
						ShowError("Authentication failed because " + My.Account.AuthenticationFailedReason, false, 120);
						break;
				}
			}
			
			// Failures 1 to 5 retry after 3 seconds, 6 to 10 after 10 seconds, and any later
			// failure after 60 seconds. The seventh failure in a row, for example, retries 10
			// seconds later.
			_failedAuthChecksInARow++;

			if (_failedAuthChecksInARow <= 5)
			{
				_nextAuthCheck = Engine.Time + 3;
			} 
			else if(_failedAuthChecksInARow <= 10)
			{
				_nextAuthCheck = Engine.Time + 10;
			}
			else
			{
				_nextAuthCheck = Engine.Time + 60;
			}
		}

		private void AccountAuthenticationChanged_Success()
		{
			_failedAuthChecksInARow = 0;
			HideError();
			
			if(My.Account.IsAuthenticated)
			{
				// Checked again because the status may have changed again before this runs.
				LoadInitialData();
			}
		}

		private void LoadInitialData()
		{
		 	// Two separate requests are sent back to back, and each is handled by its own
		 	// callback.
		 	My.MasterServer.Get("api/BattlegroundsServers/GetUnlockableItems", LoadItemDataHandleResponse);
			// The time value is the number of whole seconds since local midnight, so 13:30:15
			// sends 48615.
			My.MasterServer.Get($"api/Battlegrounds/Barracks/InitialData?time={(int)DateTime.Now.TimeOfDay.TotalSeconds}", LoadInitialData_HandleResponse);
		}

		private void LoadItemDataHandleResponse(ResponseToHttpTask task)
		{
			// On failure the previous UnlockableItems list is kept, and no error is shown.
			if (!task.Response.IsSuccessStatusCode)
			{
				return;
			}

			// Result blocks until the response body has been read.
			UnlockableItems = JsonConvert.DeserializeObject<List<UnlockableItemDto>>(task.Response.Content.ReadAsStringAsync().Result);
		}

		private void LoadInitialData_HandleResponse(ResponseToHttpTask task)
		{
			if (!task.Response.IsSuccessStatusCode)
			{
				ShowError("Loading initial data failed.");
				return;
			}

			var initialData = JsonConvert.DeserializeObject<BarracksInitialDataDto>(task.Response.Content.ReadAsStringAsync().Result);
			// MasterData is initialized before Characters and Items, because both were built with
			// it.
			HasCompletedTutorial = initialData.HasCompletedTutorial;

			MasterData.Init(initialData.MasterData);
			Characters.Init(initialData.Character);
			Characters.SetAwardedItems(initialData.AwardedItems);
			Items.Init(initialData.Items);
			QuestManager.Quests = initialData.Quests;
			QuestManager.RefreshQuests();
			QuestProgress = initialData.QuestProgression;
			_hallOfFameScreen.HallOfFameEntries = initialData.HallOfFameEntries;

			// The matchmaking screen and the popup are told about squad changes only after initial
			// data has loaded.
			Squad.Updated += _matchMakingScreen.OnSquadModelChanged;
			Squad.Updated += _squadMatchmakingPopup.OnSquadModelChanged;
			
			// Now that Characters is initialized, the menu can be built, and its chest and quest
			// buttons labelled.
			InitMenuOptions();
			UpdateChestButton();
			UpdateQuestButton();
		}

		public void EquipShield()
		{
			Items.Equip(Items._roundShield);
		}
		
		public void EquipBow()
		{
			Items.Equip(Items._shortBow);
		}
		
		public void EquipTwoHanded()
		{
			Items.Equip(Items._studdedMace);
		}

		private void UpdateChestButton()
		{
			// The button is found by a label substring, so it still matches after an earlier call
			// added a count suffix.
			var chestButton = _menu.PrimaryActions.FirstOrDefault(a => a.Label.Contains("LOOT CHESTS"));
			
			if (chestButton != null)
			{
				// All four chest tiers are summed, so 2 common and 1 rare give the label "LOOT
				// CHESTS (3)" and a flashing button.
				var chestCount = Characters.Points.CommonChests +
				                 Characters.Points.UncommonChests +
				                 Characters.Points.RareChests +
				                 Characters.Points.RoyalChests;

				chestButton.Flash = chestCount > 0;
				chestButton.Label = "LOOT CHESTS" + (chestCount > 0 ? " (" + chestCount + ")" : "");
				_menu.ForceUpdateActions();
			}
		}

		private void UpdateQuestButton()
		{
			var questButton = _menu.PrimaryActions.FirstOrDefault(a => a.Label.Contains("QUESTS"));

			if (questButton != null)
			{
				var quests = QuestManager.Quests;
				var questCount = quests.Count;

				// The button flashes when any quest is complete, while the number in the label is
				// the total quest count.
				questButton.Flash = quests.Any(q => QuestData.QuestIsComplete(q));
				questButton.Label = "QUESTS" + (questCount > 0 ? " (" + questCount + ")" : "");
				_menu.ForceUpdateActions();
			}
		}

		internal void LoadPartialData()
		{
			if (!Characters.Initialized)
			{
				return;
			}

			My.MasterServer.Get($"api/Battlegrounds/Barracks/PartialData?time={(int)DateTime.Now.TimeOfDay.TotalSeconds}", LoadPartialData_HandleResponse);
		}

		private void LoadPartialData_HandleResponse(ResponseToHttpTask task)
		{
			if (!task.Response.IsSuccessStatusCode)
			{
				ShowError("Loading partial data failed.");
				return;
			}

			// The emblem and colour are captured before Characters.Init overwrites them, so a
			// change can be detected afterwards.
			var oldEmblem = Characters.General?.ClanEmblem;
			var oldColour = Characters.General?.ClanEmblemColour ?? Color.Transparent;

			var partialData = JsonConvert.DeserializeObject<BarracksPartialDataDto>(task.Response.Content.ReadAsStringAsync().Result);
			HasCompletedTutorial = partialData.HasCompletedTutorial;
			QuestProgress = partialData.QuestProgression;
			Characters.Init(partialData.Character);
			Characters.SetAwardedItems(partialData.AwardedItems);
			Items.Init(partialData.Items);
			
			// The quest list is taken from partial data only when no quests are loaded yet.
			if(QuestManager.Quests.Count == 0)
			{
				QuestManager.Quests = partialData.Quests;
				QuestManager.RefreshQuests();
			}

			// The barracks agent is respawned only when the emblem or its colour differs from
			// before.
			if (oldEmblem != Characters.General?.ClanEmblem || oldColour != Characters.General?.ClanEmblemColour)
			{
				if (BelroTo.Game is BarracksGameMode g)
				{
                    g.ReSpawnAgent();
				}
			}

			UpdateChestButton();
			UpdateQuestButton();
		}

		/// <summary>
		/// A failed model request triggers a resync from the server, and the message is shown.
		/// </summary>
		private void CharactersCommunicationFailed(object sender, string e)
		{
			 LoadPartialData();
			 ShowError(e);
		}

		private void ItemsCommunicationFailed(object sender, string e)
		{
			LoadPartialData();
			ShowError(e);
		}

		private void ShopCommunicationFailed(object sender, string e)
		{
			LoadPartialData();
			ShowError(e);
		}

		public void CloseScreens()
		{
			// An empty name matches no screen, so every screen is hidden and the clan and battle
			// views close.
			ShowScreen("");
		}

		private void ShowScreen(string screen)
		{
			Game.Message("ShowScreen "+screen);
			
			if(screen == "character")
			{
				_characterScreen.OpenCharacterSheet();
				_characterScreen.HideToolTips();
			}

			// At most one of these screens is visible. A name such as "progression" or "crafting"
			// matches none of them, so all are hidden.
			_characterScreen.Visible = screen == "character";
			_lootChestScreen.Visible = screen == "loot_chests";
			_gearScreen.Visible = screen == "gear";
			_shopScreen.Visible = screen == "shop";
			_appearanceScreen.Visible = screen == "appearance";
			_statsScreen.Visible = screen == "stats";
			_hallOfFameScreen.Visible = screen == "hall_of_fame";
			_squadScreen.Visible = screen == "squad";
			_questsScreen.Visible = screen == "quests";

			if (screen == "clan")
			{
				ClanController.Open();
			}
			else
			{
				ClanController.Close();
			}

			if (screen == "battles")
			{
				// The flag is cleared as it is read, so only the next opening of the battles
				// screen forces a refresh.
				var forceRefresh = forceBattlesRefresh;
				forceBattlesRefresh = false;
				BattleSchedulerController.Open(forceRefresh);

				// The objective is counted only when QuestProgress is zero or more.
				if (QuestProgress >= 0)
				{
					Characters.IncrementOfflineObjective(QuestObjective.OpenBattles);
				}
			}
			else
			{
				BattleSchedulerController.Close();
			}

			// The epic battles and matchmaking overlays are closed after any screen switch.
			_epicBattlesScreen.Visible = false;
			_matchMakingScreen.Visible = false;
		}

		public void OnChestOpenned(ChestRewardsDto rewards)
		{
			_lootChestScreen.OnChestOpenned(rewards);
		}

		public void ShowPartyScreen()
		{
			ShowScreen("squad");
		}

		public void ShowClanScreen()
		{
			ShowScreen("clan");
		}

		public void ShowCharacterScreen()
		{
			ShowScreen("character");
		}

		public void ShowAppearanceScreen()
		{
			ShowScreen("appearance");
		}

		public void ShowBattlesScreen(bool forceRefresh = false)
		{
			forceBattlesRefresh = forceRefresh;
			ShowScreen("battles");
		}

		public void ShowHallOfFame()
		{
			ShowScreen("hall_of_fame");
		}

		public void ShowGearScreen()
		{
			ShowScreen("gear");
		}

		public void ShowShopScreen(ShopScreen.ShopFilterCatagory catagory)
		{
			ShopFilter = catagory;
			ShowScreen("shop");
		}

		private bool IsEquippedToFight()
		{
			// Only the Item3 equipment slot decides whether the player may join a fight.
			if (Items != null && Items.Equipment[EquipmentSlot.Item3].Item != null)
			{
				return true;
			}
			
			return false;
		}

		public void OpenMatchmakingTutorial()
		{
			_matchMakingScreen.Open(true);
		}

		public void DarkenForOnboarding()
		{
			_matchMakingScreen.ShowJustDarkened();
		}

		private void MenuAction(object sender, object e)
		{
			// A non-string action becomes null and matches no case, so it does nothing.
			switch (e as string)
			{
				/*
				 * Single item actions
				 */
				case "loot_chests":
				case "appearance":
				case "character":
				case "gear":
				case "stats":
				case "quests":
				case "hall_of_fame":
				case "squad":
				case "progression":
				case "crafting":
					ShowScreen(e as string);
					break;
				case "shop":
					// Quest progress 0 to 2 blocks the shop, matching the greyed menu option.
					if (QuestProgress >= 0 && QuestProgress < 3)
					{
						break;
					}
					ShopFilter = ShopScreen.ShopFilterCatagory.All;
					ShowScreen(e as string);
					break;
				case "clan":
					ShowScreen("clan");
					break;
				case "joinfight":
					if (IsEquippedToFight())
					{
						_matchMakingScreen.Open(false);
					}
					else
					{
						ShowError("You must select a weapon to join the game", false, 10);
					}

					break;
				case "battles":
					ShowBattlesScreen(false);
					break;
				case "epicbattles":
					Game.Message("Open epic battles");
					_epicBattlesScreen.Open();
					break;
				case "mainmenu":
					Game.Message("BarracksSystem mainmenu action");
					// When the main menu map is loaded, map unloading is suppressed before the
					// game ends.
					if (SuperKludge.MapName == "MainMenu_2017")
					{
						MapLoader.SuppressUnload = true;
					}
					BelroTo.End();
					My.MainMenu.MenuAction(false);
					break;
				case "stratmap":
					// The argument is true when the current game mode is not the barracks.
					StrategicMapGameMode.StartWithDataCenterGuess(!(BelroTo.Game is BarracksGameMode));
					break;
				case "backtogame":
					Hide();
					break;
			}
		}

		public void ShowLoginBonus(int logins, string reward)
		{
			_notificationScreen.ShowNotification("LOGIN BONUS", $"For logging in {logins.ToString()} times in a row, you've received {reward}. \n \n Use it wisely!");
		}

		private void InitMenuOptions()
		{
			if (!Characters.Initialized)
			{
				return;
			}

			_menu.ClearActions();

			if (!IsIngame && Characters.Initialized)
			{
				// The FIGHT action is offered only outside a match.
				_menu.AddPrimaryAction("FIGHT", "joinfight", true);
			}

			_menu.AddPrimaryAction("CHARACTER", "character");
			_menu.AddPrimaryAction("GEAR", "gear");
			_menu.AddPrimaryAction("SHOP", "shop");
			_menu.AddPrimaryAction("LOOT CHESTS", "loot_chests");
			_menu.AddPrimaryAction("QUESTS", "quests");

			if (IsIngame)
			{
				_menu.AddSecondaryAction("BACK TO GAME", "backtogame");
			}
			else
			{
				_menu.AddSecondaryAction("BACK TO MAIN MENU", "mainmenu");
			}

			_menu.AddSecondaryAction("PARTY", "squad");
			_menu.AddSecondaryAction("CLAN", "clan");
			_menu.AddSecondaryAction("BATTLES", "battles");
			_menu.AddSecondaryAction("MILITARI", "stratmap", false, true);
			_menu.AddSecondaryAction("EPIC BATTLES", "epicbattles");

			// The shop starts greyed, and the next frame's handler recomputes the state from
			// QuestProgress.
			_menu.SetOptionGreyed("shop", true);

			// The matchmaking tutorial opens each time the menu is built until the config records
			// it as shown.
			if (!ManualConfig.MyConfig.ToBattleOnboardShown)
			{
				OpenMatchmakingTutorial();
			}
		}

		/// <summary>
		/// Any game mode other than the barracks counts as being in game.
		/// </summary>
		public bool IsIngame => !(My.Gamemode is BarracksGameMode);

		/// <summary>
		/// This overload allows a prefix and a custom duration. The public one-argument ShowError
		/// uses no prefix and always shows for 20 seconds.
		/// </summary>
		private void ShowError(string error, bool addPrefix = true, float displayDuration = 20)
		{
			_error.Text = $"{(addPrefix ? "An error occurred: " : "")}{error}";
			_error.Visible = true;
			_errorHideAt = Engine.Time + displayDuration;
		}

		private void HideError()
		{
			// Setting the hide time to now leaves the label visible until the frame handler hides
			// it on the next frame.
			_errorHideAt = Engine.Time;
		}

		public void ShowError(string message)
		{
			// An HTML page or a 503 body is replaced by a short maintenance message instead of
			// being shown raw.
			if (message.StartsWith("<html") || message.Contains("Error 503"))
			{
				message = "Servers down for maintenance";
			}
			_error.Text = message;
			_error.Visible = true;
			_errorHideAt = Engine.Time + 20;
		}

		private void ScreenWithRotateVisibleChanged(global::BelroTo.Sdk.Gui.Control sender)
		{
			if (!sender.Visible)
			{
				_rotateActive = false;
                
                // Hiding any of the rotating screens ends a drag and records time spent for the
                // barracks equipment view.
                BelroTo.ClientStatistics?.TrackSpentTime(null, "BarracksEquipment");
			}
		}

		private void ScreenWithRotateMouseLeave(global::BelroTo.Sdk.Gui.Control sender)
		{
			_rotateActive = false;
		}

		private void ScreenWithRotateMouseUp(global::BelroTo.Sdk.Gui.Control sender, ControlMouseEventArgs e)
		{
			if(e.Button != KeyCode.MouseLeft)
			{
				return;
			}

			_rotateActive = false;
		}

		private void ScreenWithRotateMouseMove(global::BelroTo.Sdk.Gui.Control sender, ControlMouseEventArgs e)
		{
			if(!_rotateActive)
			{
				return;
			}
			
			// Scales the horizontal move so that a drag of one twenty-fifth of the UI width gives
			// 1. On a UI 1920 wide, moving 153 pixels gives about 2.
			var direction = (e.Position.X - _rotateLastMousePos.X) / (Sdk.Internals.UI.Size.X / 25);

			// The last position is updated on every move, so each event measures only the distance
			// since the one before.
			_rotateLastMousePos = e.Position;

			if (direction != 0)
			{
				RotateCharacter?.Invoke(this, direction);
			}
		}

		private void ScreenWithRotateMouseDown(global::BelroTo.Sdk.Gui.Control sender, ControlMouseEventArgs e)
		{
			if(e.Button != KeyCode.MouseLeft)
			{
				return;
			}

			// Only the left button starts a drag, which records the starting position for the
			// first move.
			_rotateLastMousePos = e.Position;
			_rotateActive = true;
		}

		public void StartTutorial()
		{
			// The battle event is ended before the local tutorial server starts with the
			// character's id.
			BattleEvent.End();
			TutorialGamemode.StartLocalServer(Characters.General.Id);
		}
	}
}
