/*
 * Holds the client side of a conquest battle: the player list, the local player's own and enemy
 * team, capture points, unit choices, and the HUD, menu and chat panels. The constructor installs
 * the mode's game systems and three teams and registers Update and CheckInput as frame callbacks.
 * Update reads Hud without a check, so CreateGui has to run before frames start. Server-driven
 * calls such as AssignPlayerToTeam, AddUnitType and SynchronizeTroopsCount fill the state.
 * InitialSyncFinished then sets Initialized, which unlocks input handling and troop updates.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.GameModes.ConquestBattle.Client.Gui;
using BelroTo.Mod.Trail;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using static BelroTo.Sdk.Internals.World;
using Animation = BelroTo.Sdk.Internals.Animation;

namespace BelroTo.Mod.GameModes.ConquestBattle
{
    internal partial class ConquestBattleClient
    {
        readonly ConquestControllers _controllers;

        public readonly ConquestBattleClientStatusChecker StatusChecker;

        public ConquestSquad PlayerSquad { get; set; }
        public Dictionary<int, CapturablePointClientInfo> ReinforcementPoints = new Dictionary<int, CapturablePointClientInfo>();
        public Dictionary<int, CapturablePointClientInfo> VictoryPoints = new Dictionary<int, CapturablePointClientInfo>();
        ConquestBattleScoreboard _scoreboard;
        ConquestBattleTeamIcons _teamIcons;

        public ConquestClientState ClientState = ConquestClientState.MapMode;
        public ConquestBattleTeam EnemyTeam;

        /// <summary>
        /// Every player passed through AssignPlayerToTeam; lookups by data Id use First, which
        /// throws when no entry matches.
        /// </summary>
        public List<ConquestBattlePlayerData> Players = new List<ConquestBattlePlayerData>();


        public ConquestBattleTeam PlayerTeam;
        public ConquestBattleStrategicMap StrategicMap = new ConquestBattleStrategicMap();
        public AbstractConquestBattleSpawnpoint SelectedSpawnpoint;
        public ConquestBattleUnit SelectedUnit;
        /// <summary>
        /// Holds the same dictionary object as TrailManager.AreaEntities, so changes made through
        /// either reference are visible in both.
        /// </summary>
        public Dictionary<Polygon, Entity> MapAreas;

        public ShowConquestBattleLabels ShowConquestBattleLabels;

        public ConquestBattleClient()
        {
            BelroTo.Game.LogicPlayerControl = new PlayerControl();
            BelroTo.Game.ClientEntity = new ClientEntity();
            BelroTo.Game.LogicHealthbar = new Healthbar();
            BelroTo.Game.LogicCamera = new Camera(false);
            ShowConquestBattleLabels = new ShowConquestBattleLabels();
            BelroTo.Game.TeamIcons = new TeamIcons();
            _controllers = new ConquestControllers();


            // The array index is the team id, since AssignPlayerToTeam reads Teams[teamId]: 0 is
            // the inactive unassigned team, and 1 and 2 are the conquest teams.
            BelroTo.Game.Teams = new Team[]
            {
                new Team(0, "unassigned", false),
                new ConquestBattleTeam(1, "team 1", true) {TeamColor = GuiColor.Red},
                new ConquestBattleTeam(2, "team 2", true) {TeamColor = GuiColor.Blue}
            };
            StatusChecker = new ConquestBattleClientStatusChecker();

            MapAreas = TrailManager.AreaEntities;
            BelroTo.ConquestBattle.State.BattleStatus = ConquestBattleStatus.Started;
            // Both callbacks run each battle frame from construction on; CheckInput waits for
            // Initialized, Update does not.
            BattleEvent.BattleFrameStarted(Update);
            BattleEvent.BattleFrameStarted(CheckInput);
        }

        /// <summary>
        /// Only logs the two counts; nothing is stored.
        /// </summary>
        public void SynchronizeVictoryPointsCount(int team1Points, int team2Points)
        {
            Game.Message("team1Points " + team1Points); 
            Game.Message("team2Points " + team2Points); 
        }
  
        

        #region part that works on client

        

        public bool Initialized { get; private set; }

        public GuiManager Gui { get; private set; }
        public HudManager Hud { get; private set; }
        public MenuManager Menu { get; private set; }

        public void CreateGui()
        {
            Gui = new GuiManager(World.Window);
            Hud = new HudManager(this);
            Menu = new MenuManager(this);
            Gui.OnButtonClickedHACK += SoundSystem.PlaySoundEvent;
            _teamIcons = new ConquestBattleTeamIcons();
            _scoreboard = new ConquestBattleScoreboard();
            // Panels are registered by name, and CheckInput shows them by the same strings, so the
            // names must match.
            BelroTo.Game.GuiManager.AddControl("strategicMapPanel", new StrategicMapActionsPanel());
            BelroTo.Game.GuiManager.AddControl("CreateSquadPanel", new CreateSquadPanel());
            BelroTo.Game.GuiManager.AddControl("JoinSquadPanel", new JoinSquadPanel());
            BelroTo.Game.GuiManager.AddControl("SquadManagementPanel", new SquadManagementPanel());
            BelroTo.Game.GuiManager.AddControl("AllChatPanel", new AllChatPanel());
            BelroTo.Game.GuiManager.AddControl("SquadChatPanel", new SquadChatPanel());
            BelroTo.Game.GuiManager.AddControl("TeamChatPanel", new TeamChatPanel());
            
        }

        void Update(float time)
        {
            StatusChecker.Update(time);
            Hud.UpdateData();
        }


        public void SynchronizeTroopsCount(int troops1, int troops2)
        {
            // Troop updates that arrive before the initial sync finishes are dropped.
            if (!Initialized) return;
            BelroTo.ConquestBattle.GetTeam(1).Troops = troops1;
            BelroTo.ConquestBattle.GetTeam(2).Troops = troops2;
            // When the own team has no troops left, the respawn countdown is hidden; PlayerTeam is
            // null for players without an active team.
            if (PlayerTeam != null && PlayerTeam.Troops == 0)
            {
                BelroTo.Game.GuiManager.HideControl("respawnCountdown");
            }
        }

        /// <summary>
        /// Covers both a first assignment and a team change: a player already in Players is taken
        /// off its old team's list, and a new one is added to Players. dataId becomes the Id that
        /// kill and statistics messages use for lookups later.
        /// </summary>
        public void AssignPlayerToTeam(int playerId, int teamId, int dataId)
        {
            ConquestBattlePlayerData playerData = Network.GetPlayerById(playerId).Get<ConquestBattlePlayerData>();
            if (BelroTo.ConquestBattle.Client.Players.Contains(playerData))
            {
                playerData.Team.Players.Remove(playerData);
              
            }
            else
            {
                BelroTo.ConquestBattle.Client.Players.Add(playerData);
            }

            playerData.Team = BelroTo.Game.Teams[teamId];
            playerData.Id = dataId;
            // For the local player, joining inactive team 0 clears PlayerTeam and EnemyTeam and
            // hides the ticket count; otherwise the enemy is the team's OppositeTeam.
            if (playerData == Network.MyPlayer.Get<PlayerData>())
            {
                if (!playerData.Team.Active)
                {
                    PlayerTeam = EnemyTeam = null;
                    BelroTo.Game.GuiManager.HideControl("ticketsCount");
                    return;
                }
                PlayerTeam = (ConquestBattleTeam) playerData.Team;
                EnemyTeam = PlayerTeam.OppositeTeam;
                
            }
            
        }

        public void OnAgentKilled(int killerDataId, int victimDataId)
        {
            // First throws if either data Id is unknown.
            PlayerData killer = Players.First(data => data.Id == killerDataId);
            PlayerData victim = Players.First(data => data.Id == victimDataId);
            bool killerIsMe = (killer.Id == Network.MyPlayer.Get<PlayerData>().Id);
            bool isSameTeam = (killer.Team == Network.MyPlayer.Get<PlayerData>().Team);
            GuiColor color;
            // A teamkill costs the killer one kill, and kill-feed colours depend on who the local
            // player is. For example, an enemy killing an enemy of the local player's team is a
            // different-team kill by someone else, not on the local team, so the colour is Red.
            if (killer.Team == victim.Team)
            {
                killer.Kills--;
                color = killerIsMe ? new GuiColor(GuiNamedColor.DarkRed) : isSameTeam ? new GuiColor(GuiNamedColor.Red) : new GuiColor(GuiNamedColor.Green);
                Profile.Message(killer.Name+" teamkilled "+victim.Name, color.Value);

            }
            else
            {
                killer.Kills++;
                color = killerIsMe ? new GuiColor(GuiNamedColor.Orange) : isSameTeam ? new GuiColor(GuiNamedColor.Green) : new GuiColor(GuiNamedColor.Red);
                Profile.Message(killer.Name + " killed " + victim.Name, color.Value);

            }
            // The victim gets a death in both cases.
            victim.Deaths++;
        }

        public void SetPlayerStatistics(int playerDataId, int kills, int deaths)
        {
            ConquestBattlePlayerData playerData = Players.First(data => data.Id == playerDataId);
            playerData.Kills = kills;
            playerData.Deaths = deaths;

            
        }

        public void OnPlayerDisconnected(int playerDataId)
        {
            // First throws on an unknown Id; the player is removed from both the client list and
            // its team's list.
            ConquestBattlePlayerData playerData = Players.First(data => data.Id == playerDataId);
            Players.Remove(playerData);
            playerData.Team.Players.Remove(playerData);
        }

        public void AddUnitType(int id, string name, int count)
        {
            // Needs PlayerTeam, which AssignPlayerToTeam sets only for the local player on an
            // active team; the unit list is created on first use.
            if(PlayerTeam.ConquestUnits == null)PlayerTeam.ConquestUnits = new List<ConquestBattleUnit>();

            var battlePlayerTroops = new ConquestBattleUnit(id)
            {
                Name = name,
                Count = count,
            };
            PlayerTeam.ConquestUnits.Add(battlePlayerTroops);
        }

        public void AddUnitGear(int troopsId, int gearId)
        {
            // First throws unless AddUnitType already added this troopsId, so gear must come after
            // its unit type.
            ConquestBattleUnit battleUnit = PlayerTeam.ConquestUnits.First(battleTroops => battleTroops.Id == troopsId);
            battleUnit.Gear.Add(Items.PartById(gearId));
        }

        /// <summary>
        /// The strategic map is initialised before Initialized turns on, so CheckInput never
        /// reaches it uninitialised.
        /// </summary>
        public void InitialSyncFinished()
        {
            StrategicMap.Initialize();
            Initialized = true;
            Menu.Show(MenuAction.Map);
            
        }

        public void SetUnitCount(int unitId, int count)
        {
            if (PlayerTeam == null) return;

            // After the count changes, a selected unit with zero or fewer left makes the status
            // checker ask for a new selection.
            PlayerTeam.ConquestUnits.First(unit => unit.Id == unitId).Count = count;

            if (SelectedUnit != null && SelectedUnit.Count <= 0)
            {
                StatusChecker.SetUnitSelectionNeeded();
            }
        }

        #endregion
    }
}
