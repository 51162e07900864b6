/*
 * Base type for every game mode, plus static helpers that read or replace the one active mode held
 * in BelroTo.Game. The name helpers lower-case or compare that mode's Name to answer offline,
 * lobby and barracks checks and to pick a ServerType. SetGamemode maps a name to a subclass, and
 * SwitchGamemode destroys the old instance before building the new one by reflection. Each
 * instance then runs a cycle of battle handlers: the constructor hooks Battle_Started, which hooks
 * the first-frame, per-frame and Battle_Ended handlers and applies lighting from the map config,
 * and Battle_Ended hooks Battle_Started again for the next battle. The sky entity and its light
 * and cloud ids are static, so every instance and the static lighting helpers work on the same
 * sky.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic;
using BelroTo.Mod.GameModes.Barracks;
using BelroTo.Mod.GameModes.Tutorial;
using BelroTo.Mod.GameModes.StrategicMap;
using BelroTo.Mod.GameModes.SequentialBattle;
using BelroTo.Sdk.Gui;
using GuiManager = BelroTo.Mod.GuiControls.GuiManager;
using BelroTo.Mod.Battlegrounds.Logic.NotificationSystem;
using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Mod.Battlegrounds.Logic.Commands;
using BelroTo.Mod.Battlegrounds.Logic.Sound.Ambience;

namespace BelroTo.Mod
{
	internal class Gamemode
	{
		public string Name = "undefined";

		/// <summary>
		/// Read only by Reset: when false, or when no battle has started yet, Reset keeps this
		/// instance and only hooks Battle_Started again instead of building a new one.
		/// </summary>
		protected bool RecreateOnRestart = true;

		public List<PlayerData> Players = new List<PlayerData>();

		/// <summary>
		/// Set by the first Battle_Started, so MapHelper.CalculateConstants runs once per instance
		/// and Reset can tell a used mode from a fresh one.
		/// </summary>
		private bool _wasStarted = false;

		/// <summary>
		/// Static sky state outlives mode switches; SkyEntity is created lazily in SetAmbientValues
		/// and reused by later modes, and the ids stay valid only while their instances remain on
		/// it.
		/// </summary>
		private static EntityModelId CloudsModelId = EntityModelId.Invalid;

		/// <summary>
		/// Handles returned by AddLightInstance and resolved with FindLightInstance; SetShadows
		/// resolves only this one, so the main light is the only light given shadow cascades.
		/// </summary>
		private static EntityLightId MainLightId = EntityLightId.Invalid;

		private static EntityLightId SecondaryLightId = EntityLightId.Invalid;

		private static Entity SkyEntity = null;

		public ClientEntity ClientEntity;

		public Netmsg NetMsg;

		/// <summary>
		/// Created per battle only on a client with a visible window; Battle_Ended and Destroy set
		/// it back to null, so readers must allow null.
		/// </summary>
		public global::BelroTo.Sdk.Gui.GuiManager NewGui
		{
			get;
			set;
		}

		/// <summary>
		/// Forwards to My.MasterServer on each read and stores nothing.
		/// </summary>
		public global::BelroTo.Mod.Utils.MasterServer MasterServer
		{
			get
			{
				return My.MasterServer;
			}
		}

		public Team[] Teams;

		public SuicideHandler Suicide;

		public SoundSystem SoundSystem;

		public InteractableObjectClientManager InteractableObjectClientManager;

		public InteractableObjectServerManager InteractableObjectServerManager;

		public RewardsManager RewardsManager;

		public BattlegroundsServerController BattlegroundsServerController;

		public CorpsesManager CorpsesManager;

		public ProjectilesManager ProjectilesManager;

		public JoinTeam LogicJoinTeam;

		public RespawnSteady LogicRespawnSteady;

		public Menu LogicMenu;

		public AgentAi LogicAgentAi;

		public WeaponDamageSystem LogicWeaponDamageSystem;

		public object LogicScoreboard;

		public Healthbar LogicHealthbar;

		public Combat LogicCombat;

		public Stamina LogicStamina;

		public WeaponData LogicWeaponData;

		public Items LogicItems;

		public ShowPlayerName LogicShowPlayerName;

		public AgentCellGrid LogicAgentCellGrid;

		public Camera LogicCamera;

		public object LogicPlayerControl;

		public RegisterServer LogicRegisterServer;

		public PropAnimation LogicPropAnimation;

		public CarryAgents LogicCarryAgents;

		public DayNightCycle LogicDayNightCycle;

		public CapturablePointsManager CapturablePointsManager;

		public TeamIcons TeamIcons;

		public PlayersEventsManager PlayersEventsManager;

		public KillMessagesManager KillMessagesManager;

		public DebugMessage DebugMessagesManager;

		public AbstractAiManager AiManager;

		public FirstPersonStanceHUD FirstPersonStanceHUD;

		public GeneralClientMessages GeneralClientMessages;

		public DelayedActionController DelayedActionController;

		public AnimationController AnimationController;

		public MapBoundary MapBoundary;

		public ClientNotificationPoller ClientNotifications;

		public Movement LogicMovement;

		public VoiceCommands VoiceCommands;

		public EmoteCommands EmoteCommands;

		public PlayerSpawnQueue PlayerSpawnQueue;

		public IngameChatModular IngameChatModular;

		public TeamhitsPunisher TeamhitsPunisher;

		public NewCapturablePointsManager NewCapturablePointsManager;

		public ChestManager ChestManager;

		public FollowCamera FollowCamera;

		public GenericScoreboard Scoreboard;

		public object IngameMenu;

		public AfkKicker AfkKicker;

		public VotingSystem VotingSystem;

		public ChatAutomute ChatAutomute;

		public AmbianceAreaDefiner AmbianceAreaDefiner;

		public BattlegroundsXpHandlers BattlegroundsXpHandlers;

		public QuestSideLog QuestLog;

		public QuestNetworkMessages QuestMessages;

		protected BattlegroundsNetworkMessages BattlegroundsNetworkMessages;

		public GuiManager GuiManager;

		public void Message(string text) => Game.Message(text);

		/// <summary>
		/// Same text that RemoveInvisibleObjects searches for in prop names.
		/// </summary>
		public const string INVISIBLE_OBJECT_NAME = "invisible_wall";

		public Team GetTeamById(int id)
		{
			// Returns null when no team has the id; Array.Find throws ArgumentNullException if
			// Teams has not been assigned.
			return Array.Find(Teams, (Team team) => team.Id == id);
		}

		public static string GetGamemode()
		{
			return BelroTo.Game.Name;
		}

		/// <summary>
		/// Compares the lower-cased name, so "Tutorial" and "tutorial" both count; AgentHit uses
		/// this to suppress kill messages in these modes.
		/// </summary>
		public static bool ModeIsOffline()
		{
			string lowerName = BelroTo.Game.Name.ToLowerInvariant();
			bool result = false;
			if (lowerName != null && (lowerName == "tutorial_old" || lowerName == "arenasingleplayer" || lowerName == "tutorial"))
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Exact, case-sensitive match, unlike the lower-cased checks around it: a mode named
		/// "barracks" returns false here.
		/// </summary>
		public static bool ModeIsBarracks()
		{
			return BelroTo.Game.Name == "Barracks";
		}

		public static bool SupressAnimationsForBarracks()
		{
			return BelroTo.Game.Name == "Barracks" && My.Barracks.SupressAnimations;
		}

		public static bool ModeIsTutorial()
		{
			return BelroTo.Game.Name == "Tutorial";
		}

		/// <summary>
		/// Case-insensitive check; "tutorial" counts both as offline and as part of the lobby.
		/// </summary>
		public static bool ModeIsPartOfLobby()
		{
			string lowerName = BelroTo.Game.Name.ToLowerInvariant();
			bool result = false;
			if (lowerName != null && (lowerName == "waves" || lowerName == "tutorial" || lowerName == "arena" || lowerName == "lobby"))
			{
				result = true;
			}
			return result;
		}

		public static ServerType GetGamemodeServerType()
		{
			// Names are matched case-insensitively. Any name not listed maps to Uninit.
			string lowerName = BelroTo.Game.Name.ToLowerInvariant();
			if (lowerName != null)
			{
				// Several names that SetGamemode accepts still map to Uninit here, such as "dm",
				// "map" and "sm". "conquestbattle" and "cb" report SequentialBattle even though
				// SetGamemode builds ConquestBattle for them.
				switch (lowerName)
				{
					case "duel":
						return ServerType.Duel;
					case "conquestbattle":
					case "cb":
					case "sequentialbattle":
					case "sb":
						return ServerType.SequentialBattle;
					case "deathmatch":
					case "dm":
					case "movie":
					case "movieplayer":
					case "development":
					case "dev":
						return ServerType.Uninit;
					case "epic":
					case "e":
					case "epicbattle":
					case "eb":
						return ServerType.EpicBattle;
					case "skirmish":
						return ServerType.Skirmish;
					case "mapeditor":
					case "map":
					case "mainmenu":
					case "barracks":
						return ServerType.Uninit;
					case "tutorial_old":
					case "waves":
						return ServerType.Waves;
					case "arena":
						return ServerType.Arena;
					case "lobby":
						return ServerType.Lobby;
					case "tutorial":
						return ServerType.Uninit;
					case "raid":
						return ServerType.Raid;
					case "strategicmap":
					case "sm":
						return ServerType.Uninit;
				}
			}
			return ServerType.Uninit;
		}

		/// <summary>
		/// Name must not be null, because ToLowerInvariant would throw. An unknown name returns
		/// false and leaves the current mode alone; a known name returns SwitchGamemode's result,
		/// which is also false when that mode is already running and force is false.
		/// </summary>
		public static bool SetGamemode(string name, bool force = false)
		{
			string lowerName = name.ToLowerInvariant();
			if (lowerName != null)
			{
				switch (lowerName)
				{
					case "duel":
						return SwitchGamemode(typeof(DuelGamemode), force);
					case "conquestbattle":
					case "cb":
						return SwitchGamemode(typeof(ConquestBattle), force);
					case "sequentialbattle":
					case "sb":
						return SwitchGamemode(typeof(global::BelroTo.Mod.GameModes.SequentialBattle.SequentialBattle), force);
					case "deathmatch":
					case "dm":
						return SwitchGamemode(typeof(Deathmatch), force);
					case "movie":
					case "movieplayer":
						return SwitchGamemode(typeof(global::BelroTo.Mod.Movie.MoviePlayer), force);
					case "development":
					case "dev":
						return SwitchGamemode(typeof(Development), force);
					// "epic"/"e" and "epicbattle"/"eb" create different classes, though
					// GetGamemodeServerType reports EpicBattle for all four.
					case "epic":
					case "e":
						return SwitchGamemode(typeof(global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Epic), force);
					case "epicbattle":
					case "eb":
						return SwitchGamemode(typeof(EpicBattle), force);
					case "skirmish":
						return SwitchGamemode(typeof(Skirmish), force);
					case "mapeditor":
					case "map":
						return SwitchGamemode(typeof(MapEditor), force);
					case "mainmenu":
						return SwitchGamemode(typeof(MainMenuGameMode), force);
					case "barracks":
						return SwitchGamemode(typeof(BarracksGameMode), force);
					case "tutorial_old":
						return SwitchGamemode(typeof(TutorialGameMode_Old), force);
					case "waves":
						return SwitchGamemode(typeof(WavesGamemode), force);
					case "arena":
						return SwitchGamemode(typeof(ArenaGamemode), force);
					case "lobby":
						return SwitchGamemode(typeof(LobbyGamemode), force);
					case "tutorial":
						return SwitchGamemode(typeof(TutorialGamemode), force);
					case "raid":
						return SwitchGamemode(typeof(RaidGamemode), force);
					case "strategicmap":
					case "sm":
						return SwitchGamemode(typeof(StrategicMapGameMode), force);
				}
			}
			return false;
		}

		/// <summary>
		/// Without force, asking for the running type is a no-op that returns false. The type must
		/// have a public parameterless constructor and derive from Gamemode, or Activator or the
		/// cast throws.
		/// </summary>
		public static bool SwitchGamemode(Type type, bool force = false)
		{
			if (BelroTo.Game == null || BelroTo.Game.GetType() != type || force)
			{
				if (BelroTo.Game != null)
				{
					// The old mode is destroyed before the new constructor runs, so its Synced
					// hook, GUI and corpses are removed before the new instance adds its own.
					BelroTo.Game.Destroy();
				}
				BelroTo.Game = (Gamemode)Activator.CreateInstance(type);
				Game.Message("Switching gamemode to " + BelroTo.Game.Name);
				Profile.Message("Switching gamemode to " + BelroTo.Game.Name);
				// Client-only: starts the mode's ambience, and stops music everywhere except
				// Barracks and MainMenu; BattleFirstFrame repeats the same steps when a battle
				// begins.
				if (!Game.IsDedicatedServer)
				{
					SoundTrigger.PlayGameModeAmbience(BelroTo.Game.Name);
					if (BelroTo.Game.Name != "Barracks" && BelroTo.Game.Name != "MainMenu")
					{
						global::BelroTo.Mod.SoundSystem.StopMusic();
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Hides, without removing, every prop whose name contains the marker text; the constructor
		/// hooks it to Client.Synced, so it reruns after each sync.
		/// </summary>
		public void RemoveInvisibleObjects()
		{
			List<Prop> list = World.Props.Where((Prop a) => Helper.Name(a).Contains("invisible_wall")).ToList();
			for (int i = 0; i < list.Count((Prop a) => true); i++)
			{
				Helper.SetVisible(list[i].Entity, false);
			}
		}

		/// <summary>
		/// Hooks Battle_Started and builds the controllers that every mode needs; the rest of the
		/// public fields stay null until other code sets them.
		/// </summary>
		public Gamemode()
		{
			BattleEvent.BattleStarted(Battle_Started, true);
			DelayedActionController = new DelayedActionController();
			AnimationController = new AnimationController();
			NetMsg = new Netmsg();
			// A process that is not a client skips the sync hook and returns here.
			if (!Network.IsClient)
			{
				return;
			}
			// Removing before adding keeps this instance's handler attached once; Destroy removes
			// it again.
			Client.Synced -= RemoveInvisibleObjects;
			Client.Synced += RemoveInvisibleObjects;
		}

		/// <summary>
		/// Called only from SwitchGamemode. Each manager is null-checked because many are created
		/// only on clients or only by some modes.
		/// </summary>
		private void Destroy()
		{
			Engine.Log(LogType.Debug, "Destroying gamemode " + Name);
			BattleEvent.CleanBattleEnd();
			LogicShowPlayerName?.RemoveLeftoverLabel();
			LogicRespawnSteady?.Destroy();
			NetMsg?.Destroy();
			ClientEntity?.Gui?.Destroy();
			NewGui?.Destroy();
			NewGui = null;
			GuiManager?.ResetManager();
			CorpsesManager?.RemoveAllCorpses();
			global::BelroTo.Mod.SoundSystem.OnGamemodeDestroy();
			// Static event raised with a null sender and the destroyed mode's name.
			Gamemode.GameModeDestroyed?.Invoke(null, Name);
			if (Network.IsClient)
			{
				Client.Synced -= RemoveInvisibleObjects;
			}
		}

		public void CheckNetworkStatus()
		{
			Gui.Message("IsClient:" + Network.IsClient);
			Gui.Message("IsServer:" + Network.IsServer);
			Gui.Message("IsDedicatedServer:" + Game.IsDedicatedServer);
		}

		/// <summary>
		/// A started mode with RecreateOnRestart set is replaced by a fresh instance of the same
		/// type through a forced switch; otherwise the same instance simply waits for the next
		/// battle start.
		/// </summary>
		public void Reset()
		{
			if (_wasStarted && RecreateOnRestart)
			{
				Game.Message("Resetting game mode");
				SwitchGamemode(GetType(), true);
			}
			else
			{
				BattleEvent.BattleStarted(Battle_Started, true);
			}
		}

		public virtual bool ForceSquadAffinity()
		{
			return false;
		}

		/// <summary>
		/// Clears per-battle state and hooks Battle_Started again, so one instance can host several
		/// battles in a row.
		/// </summary>
		public virtual void Battle_Ended()
		{
			PlayerControl.SingleplayerAgent = null;
			DelayedActionController.Reset();
			BattleEvent.ResetBattleState();
			BattleEvent.BattleStarted(Battle_Started, true);
			if (!Game.IsDedicatedServer)
			{
				NewGui?.Destroy();
				NewGui = null;
				GuiManager.ResetManager();
				CorpsesManager?.RemoveAllCorpses();
			}
			LogicShowPlayerName?.RemoveLeftoverLabel();
			_ = MasterServer;
		}

		public virtual void Battle_Started()
		{
			// BattleFirstFrame removes itself after one run; Battle_Frame_Ended stays hooked for
			// every frame.
			BattleEvent.BattleFrameEnded(BattleFirstFrame, true);
			BattleEvent.BattleFrameEnded(Battle_Frame_Ended, true);
			if (!_wasStarted)
			{
				_wasStarted = true;
				MapHelper.CalculateConstants();
			}
			// GUI and projectile managers exist only on clients with a visible window;
			// CorpsesManager is built everywhere, because BattleFirstFrame uses it without a null
			// check.
			if (!Game.IsDedicatedServer && !BelroTo.HiddenWindow)
			{
				NewGui = new global::BelroTo.Sdk.Gui.GuiManager(World.Window);
				NewGui.OnButtonClickedHACK += global::BelroTo.Mod.SoundSystem.PlaySoundEvent;
				GuiManager = new GuiManager(World.Window);
				ProjectilesManager = new ProjectilesManager();
			}
			CorpsesManager = new CorpsesManager();
			// Battle_Ended is hooked only once a battle has started, so an end without a start
			// runs no cleanup.
			BattleEvent.BattleEnded(Battle_Ended, true);
			// Loads config.cfg from the current map's folder, so this must run before
			// SetAmbientValues, which reads ManualConfig.MyConfig.
			ManualConfig.LoadConfig(BelroTo.GetMapPath(SuperKludge.MapName + "/") + "config.cfg");
			Camera.LookDirectionLocked = false;
			// FrameNumber restarts at zero each battle and rises by one at the start of every
			// battle frame.
			BelroTo.FrameNumber = 0;
			BattleEvent.BattleFrameStarted(delegate
			{
				BelroTo.FrameNumber++;
			});
			SetAmbientValues();
		}

		/// <summary>
		/// Compares teams through PlayerData: two agents with no PlayerData both give null and are
		/// not enemies, while one without PlayerData against one with a team counts as an enemy.
		/// </summary>
		public virtual bool AreEnemies(HumanAgentData agent1, HumanAgentData agent2)
		{
			return agent1.PlayerData?.Team != agent2.PlayerData?.Team;
		}

		/// <summary>
		/// Empty hook that runs at the end of every battle frame; derived modes override it.
		/// </summary>
		public virtual void Battle_Frame_Ended(float time)
		{
		}

		public virtual void BattleFirstFrame(float time)
		{
			if (!Game.IsDedicatedServer)
			{
				SoundTrigger.PlayGameModeAmbience(Name);
				if (Name != "Barracks" && Name != "MainMenu")
				{
					global::BelroTo.Mod.SoundSystem.StopMusic();
				}
			}
			// The old boundary and cell grid are removed or disabled before they are replaced, so
			// only one of each stays active.
			MapBoundary?.Remove();
			MapBoundary = new MapBoundary();
			LogicAgentCellGrid?.Disable();
			LogicAgentCellGrid = new AgentCellGrid();
			CorpsesManager.RemoveAllCorpses();
			// Passing false for this handler is what stops it from running on later frames.
			BattleEvent.BattleFrameEnded(BattleFirstFrame, false);
		}

		/// <summary>
		/// Client-only: sets sun, ambient, fog, haze, grading and wind from the map config, then
		/// rebuilds the static sky. With skyModel false the sky entity is left with no models.
		/// </summary>
		public virtual void SetAmbientValues(bool skyModel = true)
		{
			if (!Game.IsDedicatedServer)
			{
				Texture cube = Assets.Get<Texture>("/core/env/env_plain");
				Texture prefilter = Assets.Get<Texture>("/core/env/env_plain");
				Texture irradiance = Assets.Get<Texture>("/core/env/irr_plain");
				Texture irradiance2 = Assets.Get<Texture>("/core/env/irr_plain");
				World.View.SetSunLighting(ManualConfig.MyConfig.SunColor.ToVector4(), ManualConfig.MyConfig.SunDirection);
				World.View.SetAmbientLighting(ManualConfig.MyConfig.GroundAmbientColor.ToVector4(), cube, prefilter, irradiance, irradiance2);
				// Config values are stored scaled: a FogDensity of 5 becomes 0.005, a
				// FogHeightFalloff of 50 becomes 0.5, and a HazeDensity of 20 becomes 0.0002.
				World.View.SetFog(ManualConfig.MyConfig.FogDensity / 1000f, ManualConfig.MyConfig.FogColor.ToVector4(), ManualConfig.MyConfig.FogHeight, ManualConfig.MyConfig.FogHeightFalloff / 100f);
				World.View.SetHaze(ManualConfig.MyConfig.HazeDensity / 100000f, ManualConfig.MyConfig.HazeGroundColor.ToVector4(), ManualConfig.MyConfig.HazeSkyColor.ToVector4(), ManualConfig.MyConfig.HazeColorFalloff / 100f);
				World.View.SetColorGrading(ManualConfig.MyConfig.ColorGradingSettings, ManualConfig.MyConfig.ColorGradingColor.ToVector4(), ManualConfig.MyConfig.ColorGradingSettings2);
				World.View.SetWind(ManualConfig.MyConfig.WindVelocity);
				if (SkyEntity == null)
				{
					SkyEntity = new Entity();
				}
				// Clearing first means repeated calls replace the sky and clouds instead of
				// stacking copies.
				SkyEntity.ClearModelInstances();
				if (skyModel)
				{
					SkyEntity.AddModelInstance(Assets.Get<Model>("/mod/nature/sky/sky"), Transform.Identity);
					Model model = Assets.GetCopy<Model>(Assets.Get<Model>("/mod/nature/sky/clouds"));
					// The night variant is matched case-insensitively and swaps slot 0,0 of the
					// clouds model to the night-sky material.
					if (SuperKludge.DayNightVariant.ToLower() == "_nightscene")
					{
						Material material = Assets.Get<Material>("/mod/nature/sky/night_sky");
						model.SetMaterial(0, 0, material);
					}
					// The id is kept so SetCloudRotation can find the clouds later; it is not
					// updated when skyModel is false.
					CloudsModelId = SkyEntity.AddModelInstance(model, Transform.Identity);
				}
				// Must run after SkyEntity exists, because SetLighting reads it without a null
				// check.
				SetLighting(ManualConfig.MyConfig.SunDirection, ManualConfig.MyConfig.SunColor.ToVector4(), ManualConfig.MyConfig.MoonDirection, ManualConfig.MyConfig.MoonColor.ToVector4());
				SkyEntity.Culling = false;
				SkyEntity.Scene = World.Scene;
			}
		}

		/// <summary>
		/// Records when each side blocked or was blocked; either agent may be null, or may have no
		/// PlayerData, and that side is skipped.
		/// </summary>
		public virtual void AgentBlockedAgent(Agent blocker, Agent attacker)
		{
			PlayerData blockerData = blocker?.GetPlayerData<PlayerData>();
			if (blockerData != null)
			{
				blockerData.LastDidBlockTime = Engine.Time;
			}
			PlayerData attackerData = attacker?.GetPlayerData<PlayerData>();
			if (attackerData != null)
			{
				attackerData.LastGotBlockedTime = Engine.Time;
			}
		}

		public delegate void AgentHitAgentEventHandler(Agent victim, Agent source, int damage, bool death);
		public static event EventHandler<string> GameModeDestroyed;

		public event AgentHitAgentEventHandler AgentHitAgent;

		/// <summary>
		/// Every hit raises AgentHitAgent, is recorded on the victim, stamps hit times, feeds quest
		/// events and adds to the source's DamageStreak. Kill handling runs only when death is true
		/// and both agents exist.
		/// </summary>
		public virtual void AgentHit(Agent agent, Agent source, int damage, bool death)
		{
			AgentHitAgent?.Invoke(agent, source, damage, death);
			if (agent != null && source != null)
			{
				// The entry pairs the source's PlayerData, which may be null, with the damage. It
				// assumes the victim has HumanAgentData.
				agent.Get<HumanAgentData>().DealthDamageBy.Add(new Tuple<PlayerData, int>(source.GetPlayerData<PlayerData>(), damage));
			}
			PlayerData victimData = agent?.GetPlayerData<PlayerData>();
			if (victimData != null)
			{
				victimData.LastReceivedHitTime = Engine.Time;
			}
			PlayerData sourceData = source?.GetPlayerData<PlayerData>();
			if (sourceData != null)
			{
				sourceData.LastGaveHitTime = Engine.Time;
			}
			BelroTo.QuestEvents?.OnAgentDealtDamage(source, agent, damage);
			if (sourceData != null)
			{
				sourceData.DamageStreak += damage;
			}
			if (!death || agent == null || source == null)
			{
				return;
			}
			PlayersEventsManager?.OnAgentKilled(agent, source);
			// Logs a player's name and the type of its UserData when its PlayerData cannot be
			// read.
			if (victimData == null && agent.Player != null)
			{
				Game.Message("AgentHit: agent name is " + agent.Player.Name);
				if (victimData == null && agent.Player.UserData != null)
				{
					Game.Message("AgentHit: UserData is of type " + agent.Player.UserData.GetType().ToString());
				}
			}
			if (sourceData == null && source.Player != null)
			{
				Game.Message("AgentHit: source name is " + source.Player.Name);
				if (sourceData == null && source.Player.UserData != null)
				{
					Game.Message("AgentHit: UserData is of type " + source.Player.UserData.GetType().ToString());
				}
			}
			// Kill messages are skipped in offline modes and when the damage is negative.
			if (!ModeIsOffline() && damage >= 0)
			{
				KillMessagesManager?.OnPlayerKill(agent.GetPlayerData<PlayerData>(), source.GetPlayerData<PlayerData>());
			}
		}

		/// <summary>
		/// Brightness is the sum of RGB: a sun of (1, 0.9, 0.8) gives 2.7 against a moon of (0.1,
		/// 0.1, 0.2) at 0.4, so the sun takes the main light. Because only the main light gets
		/// shadows, the brighter body casts them; on a tie the sun wins.
		/// </summary>
		public static void SetLighting(Vector3 sunDirection, Vector4 sunColor, Vector3 moonDirection, Vector4 moonColor)
		{
			float sunBrightness = sunColor.X + sunColor.Y + sunColor.Z;
			float moonBrightness = moonColor.X + moonColor.Y + moonColor.Z;
			bool sunIsBrighter = sunBrightness >= moonBrightness;
			// Any count other than exactly two rebuilds both lights and sets their shadows again
			// from the config.
			if (SkyEntity.LightInstanceCount != 2)
			{
				Light mainLight = new Light
				{
					Type = LightType.Directional
				};
				Light secondaryLight = new Light
				{
					Type = LightType.Directional
				};
				SkyEntity.ClearLightInstances();
				MainLightId = SkyEntity.AddLightInstance(mainLight, Transform.Identity, Vector4.Zero);
				SecondaryLightId = SkyEntity.AddLightInstance(secondaryLight, Transform.Identity, Vector4.Zero);
				SetShadows(null);
			}
			int sunLightIndex = SkyEntity.FindLightInstance(sunIsBrighter ? MainLightId : SecondaryLightId);
			int moonLightIndex = SkyEntity.FindLightInstance(sunIsBrighter ? SecondaryLightId : MainLightId);
			// If either light can no longer be found, nothing is updated.
			if (sunLightIndex >= 0 && moonLightIndex >= 0)
			{
				SkyEntity.SetLightInstanceColor(sunLightIndex, sunColor);
				SkyEntity.SetLightInstanceTransform(sunLightIndex, Transform.CreateLookTo(Vector3.Zero, sunDirection));
				SkyEntity.SetLightInstanceColor(moonLightIndex, moonColor);
				SkyEntity.SetLightInstanceTransform(moonLightIndex, Transform.CreateLookTo(Vector3.Zero, moonDirection));
			}
		}

		/// <summary>
		/// Each pair is a distance range for one cascade, and next ranges share a bound: with three
		/// cascades, 15 ends the first and starts the second. A null argument picks the ranges from
		/// ShadowQuality.
		/// </summary>
		public static void SetShadows(Vector2[] vector2s)
		{
			if (vector2s == null)
			{
				// Quality 0 gives two cascades and 2 gives four; any other value, including 1,
				// falls to default and gives three.
				switch (ManualConfig.MyConfig.ShadowQuality)
				{
					case 0:
						vector2s = new Vector2[2]
						{
						new Vector2(0.01f, 30f),
						new Vector2(30f, 300f)
						};
						break;
					default:
						vector2s = new Vector2[3]
						{
						new Vector2(0.01f, 15f),
						new Vector2(15f, 75f),
						new Vector2(75f, 300f)
						};
						break;
					case 2:
						vector2s = new Vector2[4]
						{
						new Vector2(0.01f, 10f),
						new Vector2(10f, 50f),
						new Vector2(50f, 150f),
						new Vector2(150f, 500f)
						};
						break;
				}
			}
			if (SkyEntity != null)
			{
				int mainLightIndex = SkyEntity.FindLightInstance(MainLightId);
				if (mainLightIndex >= 0)
				{
					SkyEntity.GetLightInstanceLight(mainLightIndex).SetShadows(vector2s);
				}
			}
		}

		public static void SetCloudRotation(float value)
		{
			// In the night variant the given angle is replaced by one taken from the moon
			// direction: a direction of (0, 1) gives Atan2(-1, -0), which is -π/2.
			if (SuperKludge.DayNightVariant.ToLower() == "_nightscene")
			{
				value = Mathf.Atan2(-ManualConfig.MyConfig.MoonDirection.Y, -ManualConfig.MyConfig.MoonDirection.X);
			}
			if (SkyEntity != null)
			{
				int cloudsIndex = SkyEntity.FindModelInstance(CloudsModelId);
				if (cloudsIndex >= 0)
				{
					SkyEntity.SetModelInstanceTransform(cloudsIndex, Transform.Identity.RotateUp(value));
				}
			}
		}

		/// <summary>
		/// Clears chests and takes the quest log off NewGui when each exists.
		/// </summary>
		public virtual void ClientCleanupOnQuit()
		{
			if (ChestManager != null)
			{
				ChestManager.RemoveAllChests();
			}
			if (QuestLog != null)
			{
				NewGui.Children.Remove(QuestLog);
			}
		}

		public virtual bool ShouldGoToLobbyOnExit()
		{
			return false;
		}

		public virtual bool ShouldGoToStrategicMapOnExit()
		{
			return false;
		}

		/// <summary>
		/// The default reports no event to join: -1 with ServerType.None in the out parameter.
		/// </summary>
		public virtual long JoinEventOnExit(out ServerType serverType)
		{
			serverType = ServerType.None;
			return -1L;
		}

		public virtual bool AllowBattlesMenu()
		{
			return false;
		}

		/// <summary>
		/// No-op by default; derived modes can override it to build a map from the file.
		/// </summary>
		public virtual void GenerateMap(MapFile mapFile)
		{
		}
	}
}
