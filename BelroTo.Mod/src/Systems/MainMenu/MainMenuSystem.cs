/*
 * Runs the main menu. A single instance builds one GUI window holding a menu strip, option
 * screens, event panels, a build-notes panel and a black fade overlay, then loads the menu map in
 * singleplayer and plays a camera movie behind the menu. Menu buttons call the public Action
 * methods, most of which reset the window background and then go through ShowScreen, which decides
 * which screen is visible and records _state. Timed work runs in frame callbacks: FadeIn fades the
 * overlay, DeferredMovieStart and DeferredMoveToMainMenu wait on frame counters, UpdatePanelSizes
 * repeats for three frames after a resize, and RefreshEvents polls scheduled events. World load
 * and unload handlers open or close the window depending on whether the current map is
 * MAIN_MENU_MAP. Init must run first, because the other methods use the controls that CreateGui
 * builds.
 */
using BelroTo;
using BelroTo.Common;
using BelroTo.Mod.Utils;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Internals = BelroTo.Sdk.Internals;
using LabelOld = BelroTo.Sdk.Gui.Label;
using ButtonOld = BelroTo.Sdk.Gui.Button;
using Window = BelroTo.Sdk.Internals.Window;
using Game = BelroTo.Sdk.Internals.Game;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using BelroTo.Mod.GameModes.Barracks;

namespace BelroTo.Mod.Systems.MainMenu
{
	class MainMenuSystem
	{
		public static MainMenuSystem Instance => _instance;
		/// <summary>
		/// The constructor is private, so this eagerly created object is the only instance.
		/// </summary>
		private static readonly MainMenuSystem _instance = new MainMenuSystem();

		private bool _isInitialized;
		private State _state = State.Menu;
		private Window _window;
		private GuiManager _gui;
		private MenuStrip _menuStrip;
		private Panel _screenArea;
		private HelpScreen _helpScreen;
		private HelpScreen _loadingScreen;
		private OptionsScreen _optionsScreen;
		private GraphicsOptionsScreen _graphicsScreen;
		private SoundOptionsScreen _soundScreen;
		private ControlsOptionsScreen _controlsScreen;
		private GameSettingsScreen _gameSettingsScreen;
		private KeyBindingsScreen _keyBindingsScreen;
		private VoiceCommandsBindings _voiceCommandsBindings;
		private EmoteCommandsBindings _emoteCommandsBindings;
		private ClientMessages _infoPanel;
		private ButtonOld _showMessagesButton;
		private CreditsScreen _creditsScreen;
		private LabelOld _connectingLabel;
		private LabelOld _gameVersionLabel;
		private ButtonOld _discordLink;
		private ButtonOld _forumLink;

		/// <summary>
		/// One panel for each of the first four distinct regions that RefreshEvents sees.
		/// </summary>
		private EventPanel[] _eventPanel = new EventPanel[4];
		/// <summary>
		/// Starts far in the past, so the first RefreshEvents check passes at once. For example, at
		/// World.Time 0 the gap is 10000, which is above 300.
		/// </summary>
		private double _timeLastEventRefresh = -10000;

		/// <summary>
		/// Counts the frames UpdatePanelSizes still has to run before it unsubscribes itself.
		/// </summary>
		private int _numPanelSizeUpdates;

		public const string MAIN_MENU_MAP = "MainMenu_2017";

		private MovieTool _movieTool;
		private Control _fadeInner;
		private Control _faderPanel;
		private float _fadeAlpha;
		/// <summary>
		/// FadeIn counts this down once per battle frame before the overlay starts to fade.
		/// DeferredMovieStart compares it with _playStartFrame.
		/// </summary>
		private int _skipFadeFrame;
		private int _playStartFrame;
		private int _deferredMoveFrame;

		private MainMenuSystem()
		{
		}

		/// <summary>
		/// Repeated calls return early. CreateGui has to run before StartMapMovie, because
		/// StartMapMovie reads _faderPanel, _fadeInner and _infoPanel.
		/// </summary>
		public void Init()
		{
			if(_isInitialized)
			{
				return;
			}

			_window = new Window();
			_gui = new GuiManager(_window);
			_gui.SizeChanged += HandleGuiSizeChanged;

			_gui.OnButtonClickedHACK += SoundSystem.PlaySoundEvent;

			Client.Connected += HandleConnected;
			Client.Disconnected += HandleDisconnected;

			CreateGui();
			_isInitialized = true;

			_window.Open();
			StartMapMovie(firstLoad: true);
		}

		/// <summary>
		/// Covers the screen with an opaque overlay, registers the frame and world callbacks,
		/// starts the menu map in singleplayer, and loads the first movie entry. The movie is
		/// played a few frames later by DeferredMovieStart.
		/// </summary>
		private void StartMapMovie(bool firstLoad = false)
		{
			SoundSystem.PlayMainMenuMusic(_infoPanel?.IsNewBuild ?? false);

			_fadeAlpha = 1.0f;
			_faderPanel.Visible = true;
			_fadeInner.BackColor = Color.Black.Alpha(_fadeAlpha);
			// On the first load the overlay stays opaque for 40 frames and the movie starts at
			// frame 20. On reloads the values are 4 and 2.
			if(firstLoad)
			{
				_skipFadeFrame = 40;
				_playStartFrame = 20;
			}
			else
			{
				_skipFadeFrame = 4;
				_playStartFrame = 2;
			}

			// Handlers are registered here with true and later removed with false from inside the
			// handlers themselves.
			BattleEvent.BattleFrameStarted(FadeIn, true);
			BattleEvent.BattleStarted(HandleWorldLoaded, true);
			BattleEvent.BattleEnded(HandleWorldUnloaded, true);
			_window.BackgroundTint = Color.Black.Alpha(0).Value;
			BattleEvent.BattleFrameStarted(DeferredMovieStart, true);
			BelroTo.StartSingleplayer(MAIN_MENU_MAP);
			MapLoader.SuppressUnload = false;
			Internals.World.Window.Close();
			_movieTool = new MovieTool();
			_movieTool.Load(_movieTool.DataList[0]);
		}

		/// <summary>
		/// FadeIn lowers _skipFadeFrame by one each frame, so on the first load the count goes 40,
		/// 39 … 20 and the movie starts at 20, while the screen is still black. The handler then
		/// removes itself, so it fires only once.
		/// </summary>
		private void DeferredMovieStart(float time)
		{
			if(_skipFadeFrame == _playStartFrame)
			{
				BattleEvent.BattleFrameStarted(DeferredMovieStart, false);
				_movieTool.Execute("Play");
				Internals.World.Window.Open();
				ShowScreen(State.Menu);
			}
		}

		private void HandleWorldUnloaded()
		{
			Internals.Game.Message("*********** HandleWorldUnloaded", 0xffffffff);
			// When the menu map itself unloads, the menu window closes and the movie is stopped
			// and dropped. When any other map unloads, the menu comes back.
			if(SuperKludge.MapName == MAIN_MENU_MAP)
			{
				_window.Close();
				Internals.Game.Message("HandleWorldUnloaded - menu", 0xffffffff);
				if(_movieTool != null)
				{
					_movieTool.Execute("Stop");
					_movieTool.Deactivate();
					_movieTool = null;
				}
			}
			else
			{
				_window.Open();
				ShowScreen(State.Menu);
			}
		}

		private void HandleWorldLoaded()
		{
			Internals.Game.Message("********* HandleWorldLoaded", 0xffffffff);
			// Only a non-menu map hides the menu window. The menu map keeps it open behind the
			// movie.
			if(SuperKludge.MapName != MAIN_MENU_MAP)
			{
				_window.Close();
			}
		}

		private void HandleConnected()
		{
			_connectingLabel.Visible = false;
		}

		private void HandleDisconnected(NetworkError error, string reason)
		{
			// A zero error leaves the label unchanged. Any other value turns it into a red message
			// showing the error and the reason.
			if(error != 0)
			{
				_connectingLabel.ForeColor = Colors.Red;
				_connectingLabel.Text = string.Format("Connection error ({0}): {1}", error, reason);
			}
		}

		private void HandleGuiSizeChanged(Control sender)
		{
			SetupBackground();
			// Setting the counter to 3 makes the panel resize repeat on three consecutive frames.
			_numPanelSizeUpdates = 3;
			Game.FrameStarted += UpdatePanelSizes;
		}

		/// <summary>
		/// Resizes the info panel and all four event panels. After the third call the counter
		/// reaches 0 (3 to 2, 1, 0) and the handler unsubscribes.
		/// </summary>
		private void UpdatePanelSizes(float time)
		{
			_infoPanel.GuiSizeChanged();

			foreach(EventPanel panel in _eventPanel)
			{
				panel.GuiSizeChanged();
			}

			_numPanelSizeUpdates--;
			if(_numPanelSizeUpdates == 0)
			{
				Game.FrameStarted -= UpdatePanelSizes;
			}
		}

		private void RefreshEvents(float time)
		{
			// Fetches at most once per 300 units of World.Time. The fetch itself only runs on the
			// very first check or while the plain menu screen is showing.
			if(Internals.World.Time - _timeLastEventRefresh > 300)
			{
				if(_timeLastEventRefresh < 0 || _state == State.Menu)
				{
					_timeLastEventRefresh = Internals.World.Time;
					My.MasterServer.Get("Api/ScheduledEvent/GetEvents?limitPerRegion=2", typeof(List<ScheduledEventDto>), task =>
					{
						// On a failed response the panels keep their old events.
						if(task.Response.IsSuccessStatusCode)
						{
							foreach(EventPanel panel in _eventPanel)
							{
								panel.Clear();
							}

							List<ScheduledEventDto> events = (List<ScheduledEventDto>)task.Data;
							Dictionary<string, int> regionNameToIndex = new Dictionary<string, int>();
							int moreRegionsCounter = 0;

							// Regions get panel indexes in the order they first appear. For A, B,
							// A, C, D, E the indexes are A=0, B=1, C=2, D=3, and E gets 4, so its
							// events are dropped. Events with no region are skipped.
							foreach(ScheduledEventDto ev in events)
							{
								if(!string.IsNullOrEmpty(ev.Region))
								{
									if(!regionNameToIndex.ContainsKey(ev.Region))
									{
										regionNameToIndex[ev.Region] = moreRegionsCounter;
										moreRegionsCounter++;
									}

									if(regionNameToIndex[ev.Region] < 4)
									{
										_eventPanel[regionNameToIndex[ev.Region]].AddEvent(ev);
									}
								}
							}
						}
					});
				}
			}
		}

		/// <summary>
		/// Holds the overlay for _skipFadeFrame frames, then lowers alpha by 0.4 per unit of frame
		/// time, so a full fade from 1 takes 2.5 units. At 0 the handler unsubscribes and the
		/// overlay is hidden.
		/// </summary>
		private void FadeIn(float time)
		{
			if(_skipFadeFrame > 0)
			{
				_skipFadeFrame--;
				return;
			}

			_fadeAlpha -= time * 0.4f;

			if(_fadeAlpha <= 0)
			{
				_fadeAlpha = 0;
				BattleEvent.BattleFrameStarted(FadeIn, false);
				_faderPanel.Visible = false;
				return;
			}

			_fadeInner.BackColor = Color.Black.Alpha(_fadeAlpha);
		}

		/// <summary>
		/// Builds every control once for each GuiManager. The fader is added first, and the menu
		/// strip, screens, panels and labels are added after it.
		/// </summary>
		private void CreateGui()
		{
			SetupBackground();

			_gui.KeyDown += (sender, e) =>
			{
				// Escape returns to the menu through MenuAction, except while a multiplayer client
				// is starting.
				if(e.Key == KeyCode.Escape && !BelroTo.MultiplayerClientStarting())
				{
					Game.Message("Escape pressed on main menu GUI", 0xffffffff);
					MapLoader.SuppressUnload = false;
					MenuAction();
				}
			};
			_gui.KeyDown += (sender, args) =>
			{
				// Left Control plus left Shift plus NumLock sends the console command "em".
				if(Input.KeyDown(KeyCode.LeftControl) && Input.KeyDown(KeyCode.LeftShift) && Input.KeyClicked(KeyCode.NumLock))
				{
					ConsoleCommand.Engine_ConsoleCommand("em");
				}
			};

			_faderPanel = new Panel
			{
				Dock = DockStyle.Fill
			};

			Control last = _faderPanel;
			// The overlay is ten fill-docked panels nested inside one another. Only the innermost
			// one is tinted.
			for(int i = 0; i < 10; i++)
			{
				Panel inner = new Panel() { Dock = DockStyle.Fill };
				last.Children.Add(inner);
				last = inner;
			}
			_fadeInner = last;

			_fadeAlpha = 1.0f;
			_fadeInner.BackColor = Color.Black.Alpha(_fadeAlpha);
			_skipFadeFrame = 4;
			_faderPanel.Visible = true;
			_gui.Add(_faderPanel);

			_menuStrip = new MenuStrip(this);
			_screenArea = new Panel
			{
				Dock = DockStyle.Fill
			};
			_gui.Add(_menuStrip, _screenArea);

			_showMessagesButton = new ButtonOld(Appearances.HudButtonSmall)
			{
				Text = "Show Build Notes",
				Font = Appearances.SongStd.Regular(20f),
				Size = new Size(175, 40),
				Position = new Point(UI.Size.X - 185, 10),
				Anchor = AnchorStyle.TopRight,
				Visible = false
			};
			_infoPanel = new ClientMessages();
			_showMessagesButton.Click += c =>
			{
				_infoPanel.Visible = true;
				_showMessagesButton.Visible = false;
			};

			// Runs three resize passes once the panels exist, matching what HandleGuiSizeChanged
			// does.
			_numPanelSizeUpdates = 3;
			Game.FrameStarted += UpdatePanelSizes;

			_eventPanel[0] = new EventPanel(0, 1);
			_eventPanel[1] = new EventPanel(-1, 1);
			_eventPanel[2] = new EventPanel(0, 2);
			_eventPanel[3] = new EventPanel(-1, 2);

			// Event panels start hidden. ShowScreen shows only the ones that have events.
			_eventPanel[0].Visible = false;
			_eventPanel[1].Visible = false;
			_eventPanel[2].Visible = false;
			_eventPanel[3].Visible = false;

			_gui.Add(_eventPanel[0], _eventPanel[1], _eventPanel[2], _eventPanel[3]);
			Game.FrameStarted += RefreshEvents;

			_gui.Add(_infoPanel, _showMessagesButton);

			_helpScreen = new HelpScreen(this);
			_optionsScreen = new OptionsScreen(this);
			_loadingScreen = new HelpScreen(this, true);
			_graphicsScreen = new GraphicsOptionsScreen(this);
			_soundScreen = new SoundOptionsScreen(this);
			_controlsScreen = new ControlsOptionsScreen(this);
			_keyBindingsScreen = new KeyBindingsScreen(this);
			_voiceCommandsBindings = new VoiceCommandsBindings(this);
			_emoteCommandsBindings = new EmoteCommandsBindings(this);
			_gameSettingsScreen = new GameSettingsScreen(this);
			_creditsScreen = new CreditsScreen(this);
			_screenArea.Children.Add(_helpScreen, _optionsScreen, _graphicsScreen, _soundScreen, _controlsScreen,
									_gameSettingsScreen, _keyBindingsScreen, _voiceCommandsBindings,
									_emoteCommandsBindings, _creditsScreen, _loadingScreen);

			_gameVersionLabel = new LabelOld
			{
				ForeColor = Color.DarkGray.Alpha(90),
				Text = "V: " + Game.ReleaseVersion,
				TextAlign = Alignment.BottomRight,
				Font = Appearances.SongStd.Regular(30f),
				Size = new Size(120, 35),
				Position = new Point(UI.Size.X - 140, UI.Size.Y - 55),
				Anchor = AnchorStyle.BottomRight
			};
			_gui.Add(_gameVersionLabel);

			_discordLink = new ButtonOld(Appearances.HudButtonSmall);
			_discordLink.Font = Appearances.SongStd.Regular(20f);
			_discordLink.TextSizing = TextSizing.Fill;
			_discordLink.Text = "Join Our Discord!";
			_discordLink.Size = new Size(175, 40);
			_discordLink.ForeColor = Colors.DimWhite;
			_discordLink.Position = new Point(10, 10);
			_discordLink.TextAlign = Alignment.Center;
			_discordLink.Anchor = AnchorStyle.TopLeft;
			// Opens the invite link in the system's default handler through shell execute.
			_discordLink.Click += sender => 
			{
				new Process {
					StartInfo = new ProcessStartInfo {
						UseShellExecute = true,
						FileName = "https://discordapp.com/invite/exampleInvite"
					}
				}.Start(); 	
			};

			ButtonOld deathMatchButton = new ButtonOld(Appearances.HudButtonSmall);
			deathMatchButton.Font = Appearances.SongStd.Regular(20f);
			deathMatchButton.TextSizing = TextSizing.Fill;
			deathMatchButton.Text = "Deathmatch Mode";
			deathMatchButton.Size = new Size(175, 40);
			deathMatchButton.ForeColor = Colors.DimWhite;
			deathMatchButton.Position = new Point(195, 10);
			deathMatchButton.TextAlign = Alignment.Center;
			deathMatchButton.Anchor = AnchorStyle.TopLeft;
			deathMatchButton.Click += sender => { Deathmatch.StartLocalServer(); };

			_gui.Add(_discordLink, deathMatchButton);

			_connectingLabel = new LabelOld
			{
				ForeColor = Color.White,
				Text = "Connecting...",
				TextAlign = Alignment.TopCenter,
				Font = Appearances.GondolaFontType.Regular(20),
				HACK_FontOffset = Appearances.HACK_GondolaRegularFontOffset30,
				Size = new Size(500, 50),
				Position = new Point(UI.Size.X * 0.5f - 250, 50),
				Anchor = AnchorStyle.Top,
				Visible = false
			};

			_gui.Add(_connectingLabel);
		}

		public void ShowBuildNotesButton()
		{
			_showMessagesButton.Visible = true;
		}

		public void UpdateLoadingScreen()
		{
			_loadingScreen.UpdateSizeAndPosition();
		}

		public void UpdateHelpScreen(float time)
		{
			_helpScreen.UpdateSizeAndPosition();
		}

		private void ShowScreen(State screen)
		{
			// Only the plain menu screen shows the menu strip, the event panels and possibly the
			// build-notes button. Every other screen hides the info and event panels.
			_menuStrip.Visible = (screen == State.Menu);
			if(screen != State.Menu)
			{
				_infoPanel.Visible = false;
				foreach(EventPanel panel in _eventPanel)
				{
					panel.Visible = false;
				}
			}
			else
			{
				// The button appears only when the info panel is initialized but closed, so that
				// it can reopen the panel.
				_showMessagesButton.Visible = _infoPanel.Initialized && !_infoPanel.Visible;
				foreach(EventPanel panel in _eventPanel)
				{
					if(panel.HasEvents())
					{
						panel.Visible = true;
					}
				}
			}

			if(screen == State.Help)
			{
				_helpScreen.UpdateSizeAndPosition();
			}

			// UpdateHelpScreen is subscribed only when the help screen goes from hidden to shown,
			// and removed only when it goes the other way, so it never runs twice per frame.
			bool wasVisible = _helpScreen.Visible;
			if(wasVisible && screen != State.Help)
			{
				Game.FrameStarted -= UpdateHelpScreen;
			}
				
			_helpScreen.Visible = (screen == State.Help);
			
			if(!wasVisible && _helpScreen.Visible)
			{
				Game.FrameStarted += UpdateHelpScreen;
			}
				
			_optionsScreen.Visible = (screen == State.Options);
			_loadingScreen.Visible = (screen == State.Loading);
			_graphicsScreen.Visible = (screen == State.Graphics);
			_soundScreen.Visible = (screen == State.Sound);
			_controlsScreen.Visible = (screen == State.Controls);
			_gameSettingsScreen.Visible = (screen == State.GameSettings);
			_creditsScreen.Visible = (screen == State.Credits);
			_keyBindingsScreen.Visible = (screen == State.KeyBindings);
			_voiceCommandsBindings.Visible = (screen == State.VoiceKeyBindings);
			_emoteCommandsBindings.Visible = (screen == State.EmoteKeyBindings);

			if(screen != State.Menu)
			{
				_connectingLabel.Visible = false;
			}

			_state = screen;
			_window.Open();
		}
		
		/// <summary>
		/// Sets MapLoader.SuppressUnload before ending the current game, then hides the fader and
		/// menu strip and enters the barracks.
		/// </summary>
		public void PlayAction()
		{
			MapLoader.SuppressUnload = true;
			BelroTo.End(stayOnLoadingScreen: false);

			_faderPanel.Visible = false;
			_menuStrip.Visible = false;
			BarracksGameMode.EnterBarracks();
		}

		public void MenuAction(bool stayOnLoadingScreen = false)
		{
			Game.Message("MenuAction", 0xffffffff);
			// Reads the graphics-changed flag and clears it, so one graphics visit forces exactly
			// one full reload of the menu map.
			bool needsSwitch = _graphicsScreen._hasChanged;
			_graphicsScreen._hasChanged = false;
			if(SuperKludge.MapName == MAIN_MENU_MAP && !needsSwitch)
			{
				MapLoader.SuppressUnload = true;
			}

			bool inMainMenu = BelroTo.Game is MainMenuGameMode;
			// During a battle outside the main-menu game mode, closing the window is all this
			// does.
			if(BattleEvent.IsBattleActive && !inMainMenu)
			{
				Game.Message("_Window.Close from MenuAction", 0xffffffff);
				_window.Close();
				return;
			}

			// Leaving a game, or returning after a graphics change, fades to black and switches to
			// the menu mode four frames later. Reaching the else branch while not in the menu mode
			// means stayOnLoadingScreen was true.
			if (needsSwitch || (!inMainMenu && !stayOnLoadingScreen))
			{
				Game.Message("Starting deferred move to main menu", 0xffffffff);

				_fadeAlpha = 1.0f;
				_faderPanel.Visible = true;
				_fadeInner.BackColor = Color.Black.Alpha(_fadeAlpha);
				_skipFadeFrame = 4;

				_window.Open();

				_deferredMoveFrame = 4;
				BattleEvent.BattleFrameStarted(DeferredMoveToMainMenu, true);
				return;
			}
			else
			{
				SetupBackground();

				if(!inMainMenu)
				{
					Gamemode.SwitchGamemode(typeof(MainMenuGameMode));
					StartMapMovie();
				}

				ShowScreen(stayOnLoadingScreen ? State.Loading : State.Menu);

				if(!inMainMenu)
				{
					_window.Close();
				}
			}
		}

		/// <summary>
		/// The counter is decremented before the check, so starting from 4 the switch happens on
		/// the fourth frame and the handler then removes itself.
		/// </summary>
		private void DeferredMoveToMainMenu(float time)
		{
			_deferredMoveFrame--;
			if(_deferredMoveFrame == 0)
			{
				BattleEvent.BattleFrameStarted(DeferredMoveToMainMenu, false);

				Gamemode.SwitchGamemode(typeof(MainMenuGameMode));
				StartMapMovie();
			}
		}

		public void OptionsAction()
		{
			SetupBackground();
			ShowScreen(State.Options);
		}

		public void GraphicsAction()
		{
			// Marks graphics as changed so the next MenuAction takes the deferred reload path. An
			// active battle is ended first.
			_graphicsScreen._hasChanged = true;
			if(BattleEvent.IsBattleActive)
			{
				MapLoader.SuppressUnload = false;
				BelroTo.End(stayOnLoadingScreen: false);
			}

			SetupBackground();
			ShowScreen(State.Graphics);
		}

		public void SoundAction()
		{
			SetupBackground();
			ShowScreen(State.Sound);
		}

		public void ControlsAction()
		{
			SetupBackground();
			ShowScreen(State.Controls);
		}

		public void GameSettingsAction()
		{
			SetupBackground();
			ShowScreen(State.GameSettings);
		}

		public void KeyBindingsAction()
		{
			SetupBackground();
			ShowScreen(State.KeyBindings);
		}

		public void VoiceKeyBindingsAction()
		{
			SetupBackground();
			ShowScreen(State.VoiceKeyBindings);
		}

		public void EmoteKeyBindingsAction()
		{
			SetupBackground();
			ShowScreen(State.EmoteKeyBindings);
		}

		/// <summary>
		/// Both the loading screen and the help screen get the same image. Music stops before the
		/// loading screen is shown.
		/// </summary>
		public void LoadingAction(string imagePath = "/mod/ui/mainmenu/background/LoadingScreenMain")
		{
			_loadingScreen.SetImage(imagePath);
			_helpScreen.SetImage(imagePath);
			SoundSystem.StopMusic();
			SetupBackground();
			ShowScreen(State.Loading);
		}

		public void CreditsAction()
		{
			SetupBackground();
			ShowScreen(State.Credits);
		}

		public void EpicAction()
		{
			Assembly dll;
			// Prefers the newer assembly and falls back to the older path if loading it throws.
			if(File.Exists(BelroTo.EpicDllNew))
			{
				try
				{
					dll = Assembly.LoadFrom(BelroTo.EpicDllNew);
				}
				catch(Exception)
				{
					dll = Assembly.LoadFrom(BelroTo.EpicDll);
				}
			}
			else
			{
				dll = Assembly.LoadFrom(BelroTo.EpicDll);
			}

			Type epicGamemode = dll.GetType("BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.TheEpic");

			// Start is invoked on BelroTo.Game, so the switch to the loaded game mode has to
			// happen before the call.
			Gamemode.SwitchGamemode(epicGamemode, true);
			epicGamemode.GetMethod("Start").Invoke(BelroTo.Game, new object[] { });
		}

		public void HelpAction()
		{
			SetupBackground();
			ShowScreen(State.Help);
		}

		public void QuitAction()
		{
			BelroTo.Exit();
		}

		private void SetupBackground()
		{
			// Over an active non-menu battle the window gets a dark tint with alpha 192. Otherwise
			// the tint is fully transparent, so the menu movie shows through.
			if(BattleEvent.IsBattleActive && !(BelroTo.Game is MainMenuGameMode))
			{
				_window.ClearParts();
				_window.BackgroundTint = Color.Black.Alpha(192).Value;
				_window.IsSolid = false;
			}
			else
			{
				_window.ClearParts();
				_window.BackgroundTint = Color.Black.Alpha(0).Value;
				_window.IsSolid = false;
			}
		}

		/// <summary>
		/// Tears down the menu GUI while the test runs. GuiControlsTestClosed then builds a new
		/// manager and GUI and fades the menu back in.
		/// </summary>
		private void GuiControlsTestAction()
		{
			_gui.Destroy();
			GuiControlsTest test = new GuiControlsTest(_window);
			test.Closed += GuiControlsTestClosed;
		}
		
		private void GuiControlsTestClosed(object sender, EventArgs e)
		{
			_gui = new GuiManager(_window);
			_gui.OnButtonClickedHACK += SoundSystem.PlaySoundEvent;
			CreateGui();
			ShowScreen(State.Menu);
			_fadeAlpha = 1.0f;
			_faderPanel.Visible = true;
			_fadeInner.BackColor = Color.Black.Alpha(_fadeAlpha);
			BattleEvent.BattleFrameStarted(FadeIn, true);
		}
	}
}
