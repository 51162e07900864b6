/*
 * Runs the client side of a raid battle. The constructor builds the HUD bar, tip box, overview
 * map, end panel, XP panel and, for most raid types, a minimap, then registers Update to run on
 * each battle frame. A private status moves between not initialized, waiting for battle, dead,
 * spawned, waiting for respawn and battle ended. The public Switch methods change it from outside,
 * and Update changes it when the local agent appears or dies. Each frame Update advances a flash
 * timer, reads keys, refreshes the HUD and flag indicators through UpdateUI, and writes the center
 * label for the current status. Chat events lock and unlock player input, and clicks on point
 * buttons become respawn requests to the server.
 */
using BelroTo.Mod.Battlegrounds.Logic.Battlegrounds;
using BelroTo.Mod.Battlegrounds.Logic.Gui;
using BelroTo.Mod.Gui1;
using BelroTo.Mod.Gui1.Controls.Hud;
using BelroTo.Mod.Systems.MainMenu;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod
{
    /// <summary>
    /// The constructor subscribes handlers and adds controls to NewGui, so each new instance adds
    /// its own set of both.
    /// </summary>
    public class RaidClientController
    {
        /// <summary>
        /// The values run from 0 to 5, so NotInitialized is also the default, and the constructor
        /// sets it explicitly through SwitchToNotInitStatus.
        /// </summary>
        private enum RaidClientStatus
        {
            NotInitialized = 0,
            WaitingForBattle = 1,
            Dead = 2,
            Spawned = 3,
            WaitingForRespawn = 4,
            BattleEnded = 5
        }
        /// <summary>
        /// Supplies the capture state that colors each flag and decides which points a team may
        /// spawn on. Its Map count also gates flag creation in UpdateUI.
        /// </summary>
        public AdjacencyMap AdjacencyMap = new AdjacencyMap();

        /// <summary>
        /// Field and Forest raids get no minimap, and their flags are always drawn at full opacity.
        /// </summary>
        public RaidType Type;

        private RaidClientStatus _status;

        /// <summary>
        /// This is a world time. While waiting for respawn, the rounded seconds left drive the
        /// label and trigger the spawn camera once 2 or fewer remain.
        /// </summary>
        public float RespawnTime;

        /// <summary>
        /// Read during the spawn zoom, so it must be set before the respawn countdown reaches 2
        /// seconds.
        /// </summary>
        public Transform RespawnLocation;

        /// <summary>
        /// Drives the countdown shown while waiting for the battle and while defenders prepare.
        /// </summary>
        public float BattleBeginsTime;

        /// <summary>
        /// Drives the HUD timer. The tip box is shown only when more than 20 seconds have passed
        /// since this time.
        /// </summary>
        public float BattleEndsTime;

        // Minimap GUI
        private RaidMinimap _minimap;
        private RaidHUDBar _hudBar;
        private RaidOverviewMap _overviewMap;

        private RaidEndPanel _endPanel;

        /// <summary>
        /// Keyed by point id and filled only once, in UpdateUI.
        /// </summary>
        private Dictionary<int, FlagIndicator> _pointFlags = new Dictionary<int, FlagIndicator>();

        private TipBox _tipBox;

        /// <summary>
        /// These properties forward to the HUD bar's labels, so _hudBar must exist before any
        /// status switch writes to them.
        /// </summary>
        private Label _timeLabel { get { return _hudBar.TimeLabel; } }
        private Label _attackerTroops { get { return _hudBar.AttackersTroopsValueLabel; } }
        private Label _defenderTroops { get { return _hudBar.DefendersTroopsValueLabel; } }
        private Label _attackerTroopsLabel { get { return _hudBar.AttackersTroopsLabel; } }
        private Label _defenderTroopsLabel { get { return _hudBar.DefendersTroopsLabel; } }
        private Label _centerLabel { get { return _hudBar.CenterLabel; } }
        /// <summary>
        /// Starts with the auto-spawn hint text, which ShowMapAfterDeath later replaces with the
        /// player's team line.
        /// </summary>
        private Label _bottomLabel;

        private XpPanel _xpPanel;

        /// <summary>
        /// _defendersPrepping hides the troop counters and shows a countdown while spawned, until
        /// InitMessageReceived arrives in a later status. _zoomedThisSpawn limits the spawn zoom to
        /// once per respawn wait. _chatOpen blocks the map toggle key.
        /// </summary>
        private bool _defendersPrepping = false, _zoomedThisSpawn = false, _chatOpen = false;

        /// <summary>
        /// Read from the capturable points manager each time it is used, so its contents can differ
        /// between frames.
        /// </summary>
        private List<ActivatableCapturablePoint> points { get { return BelroTo.Game.NewCapturablePointsManager.ActivatableCapturablePoints; } }

        /// <summary>
        /// Holds the farthest flag distance found in the previous UpdateUI pass, and the current
        /// pass scales its fade by it.
        /// </summary>
        private float _maxDistance;
        /// <summary>
        /// _hudBar and _bottomLabel are both created before SwitchToNotInitStatus, because that
        /// method writes to the center label and the bottom label.
        /// </summary>
        public RaidClientController(RaidType type)
        {
            Type = type;
            // When chat is disabled no chat handlers are attached, so _chatOpen stays false and
            // the map key is never blocked.
            if (!ManualConfig.MyConfig.DisableChat)
            {
                BelroTo.Game.IngameChatModular.ChatPanel.ChatOpenned += OnChatOpen;
                BelroTo.Game.IngameChatModular.ChatPanel.MessageEntered += OnMessageEntered;
                BelroTo.Game.IngameChatModular.ChatPanel.MessageCanceled += OnChatClosed;
            }
            _hudBar = new RaidHUDBar(BelroTo.Game.NewGui);
            // The minimap exists only for raid types other than Field and Forest, which is why
            // other code reaches it with null-conditional calls.
            if (type != RaidType.Field && type != RaidType.Forest)
            {
                _minimap = new RaidMinimap();
                _minimap.Visible = false;
                BelroTo.Game.NewGui.Add(_minimap);
            }

            _endPanel = new RaidEndPanel();

            _tipBox = new TipBox();

            BelroTo.Game.NewGui.Add(_hudBar, Alignment.TopCenter);
            BelroTo.Game.NewGui.Add(_tipBox, Alignment.BottomCenter, new Padding(0, 0, 0, 50));

            _overviewMap = new RaidOverviewMap();

            _xpPanel = new XpPanel(BelroTo.Game.NewGui);
            BattlegroundsNetworkMessages.OnXpReceived += _xpPanel.OnXpReceived;
            BattlegroundsNetworkMessages.OnCpReceived += _xpPanel.OnCpRecieved;

            // From here on, Update is called on every battle frame.
            BattleEvent.BattleFrameStarted(Update);

            _bottomLabel = new Label() { Text = "Press E to automatically spawn after dying.", Size = new Size(400, 70), Anchor = AnchorStyle.Center, ControlStyle = Appearances.WindowThinBorderWithMinShadow, ForeColor = Color.White, Visible = false, Font = Appearances.SongStd.Regular(25) };

            SwitchToNotInitStatus();
        }
        /// <summary>
        /// Returns the seconds elapsed in the current flash cycle, a value from 0 up to just past
        /// 1.2.
        /// </summary>
        public float GetFlashTimer()
        {
            return flash_cycle_time;
        }
        public void SetBattleExpanded()
        {
            BelroTo.Raid.BattleHasExpanded = true;
        }
        private void SwitchToNotInitStatus()
        {
            _centerLabel.Text = "Wait for server to obtain data";
            _centerLabel.Visible = true;
            _bottomLabel.Visible = false;
            _status = RaidClientStatus.NotInitialized;
        }
        /// <summary>
        /// Example: with BattleEndsTime at 100 and the world time at 125, the tip box shows. The
        /// center label text is left alone here because Update writes the countdown on the next
        /// frame.
        /// </summary>
        public void SwitchToWaitingForBattleStatus()
        {
            if (World.Time - BattleEndsTime > 20)
            {
                _tipBox.Show();
            }
            _centerLabel.Visible = true;
            _bottomLabel.Visible = false;
            _status = RaidClientStatus.WaitingForBattle;
        }

        public void SwitchToDefendersPrepping()
        {
            if (World.Time - BattleEndsTime > 20)
            {
                _tipBox.Show();
            }
            // Players on the attacking side wait as in WaitingForBattle. Defenders get an
            // initialised map and enter Dead with no death delay, so they can choose a spawn point
            // during preparation.
            if (RaidGamemode.IsAttackersTeam(Network.MyPlayer.Get<PlayerData>().Team.Id))
            {
                _centerLabel.Visible = true;
                _bottomLabel.Visible = false;
                _status = RaidClientStatus.WaitingForBattle;
            }
            else
            {
                _defendersPrepping = true;
                _overviewMap.InitialiseMap();
                SwitchToDeadStatus(true);
            }
        }

        /// <summary>
        /// Picks the "_round_won" or "_round_lost" sound rule from Victory. BattleEnded has no case
        /// in Update, so the status stays as it is until another Switch call, and UpdateUI hides
        /// the flags because the status is not Spawned.
        /// </summary>
        public void OnTeamWon(EndScreenParams end_params)
        {
            PlayerControl.SupressCharacterInputs = true;
            string name = end_params.Victory == true ? "_round_won" : "_round_lost";
            SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict[name].GetSound());
            if (_overviewMap.MapShown)
            {
                _overviewMap.HideMap();
            }
            BelroTo.Game.NewGui.Children.Remove(_xpPanel.Panel);
            _endPanel.SetActive(end_params);
            _status = RaidClientStatus.BattleEnded;
        }

        /// <summary>
        /// With initialisation the map appears at once and _deathTime is left unchanged. Otherwise
        /// the death time is recorded, and Update waits DEATH_WAIT_TIME before animating the map
        /// in.
        /// </summary>
        public void SwitchToDeadStatus(bool initialisation = false)
        {
            _status = RaidClientStatus.Dead;
            if (initialisation)
            {
                ShowMapAfterDeath(false);
                return;
            }
            _deathTime = (float)World.Time;
        }

        /// <summary>
        /// Casts the local team to RaidTeam and shows its id in the bottom label, colored with the
        /// team color.
        /// </summary>
        private void ShowMapAfterDeath(bool animate = true)
        {
            RaidTeam player_team = (RaidTeam)Network.MyPlayer.Get<RaidPlayerData>().Team;
            if (animate)
            {
                _overviewMap.AnimateToMap();
            }
            else
            {
                _overviewMap.ShowMap(false);
            }
            _centerLabel.Visible = true;
            _bottomLabel.Text = "You are on Team " + player_team.Id + ".";
            _bottomLabel.ForeColor = player_team.Color;
            _bottomLabel.Visible = true;
        }

        /// <summary>
        /// Hides the map without animation and leaves the center label for the respawn countdown.
        /// </summary>
        public void SwitchToWaitingForRespawnStatus()
        {
            _overviewMap.HideMap(false);
            _bottomLabel.Visible = false;
            _centerLabel.Visible = true;
            _status = RaidClientStatus.WaitingForRespawn;

        }
        /// <summary>
        /// Aligns the minimap's up direction with the overview map before flags become visible.
        /// </summary>
        public void SwitchToSpawnedStatus()
        {
            _minimap?.SetUpDirection(_overviewMap.GetUpDirection());
            _bottomLabel.Visible = false;
            _centerLabel.Visible = false;
            _status = RaidClientStatus.Spawned;
        }
        /// <summary>
        /// THRESHOLD_DISTANCE extends the fade range in the flag alpha formula. FLAG_HEIGHT lifts
        /// each flag above its point.
        /// </summary>
        private const float THRESHOLD_DISTANCE = 10f;
        private const float FLAG_HEIGHT = 4;

        private const float DEATH_WAIT_TIME = 3;

        /// <summary>
        /// Together these give a flash cycle of 1.2 seconds.
        /// </summary>
        public const float FLASHING_OFF_TIME = .4f;
        public const float FLASHING_ON_TIME = .8f;
        private float flash_cycle_time = 0;
        private const float TIME_BETWEEN_UPDATES = 1f;
        private float last_map_update = 0f;
        private float _deathTime = 0;
        /// <summary>
        /// The time argument is added to flash_cycle_time on each call, so it is the step per
        /// frame.
        /// </summary>
        private void Update(float time)
        {
            flash_cycle_time += time;
            // The timer goes back to 0 once it passes 1.2.
            if (flash_cycle_time > FLASHING_ON_TIME + FLASHING_OFF_TIME)
            {
                flash_cycle_time = 0;
            }
            PlayerData player = Network.MyPlayer.Get<PlayerData>();
            // SPECTATE MODE
            if (player == null || player.Agent == null || player.Agent.IsDead)
            {
                // Spectate mode requires S and P held together, a Steam id that ConsoleCommand
                // accepts, and a suppressed follow camera. It moves the local player to the
                // spectators team, hides the map and turns on the free camera.
                if (Input.KeyDown(KeyCode.S) && Input.KeyDown(KeyCode.P) && ConsoleCommand.IsValidSteamId(My.Account.SteamId) && BelroTo.Game.FollowCamera.Supress)
                {
                    Game.Message("Player's steam Id is " + My.Account.SteamId);
                    player.Team = BelroTo.Raid.Teams[RaidGamemode.SPECTATORS_TEAM_ID];
                    if(_overviewMap != null)
                    _overviewMap.HideMap(true);
                    GeneralClientMessages.AddMessage("Spectate Mode Enabled", GuiColor.Purple);
                    BelroTo.Game.FollowCamera.Supress = false;
                    BelroTo.Raid.LogicCamera.FreeCamEnabled = true;
                    
                }
            }

            // This branch reads player.Agent, so it is skipped when the local player or agent is
            // missing. It pings the first point within 20 units.
            if (MappedInputHandler.KeyClicked(MappedInputKey.Call_To_Action, false) && !_overviewMap.MapShown && player != null && player.Agent != null)
            {
                // The key is ignored while the overview map is shown. FirstOrDefault takes the
                // first match in list order, not the nearest point.
                ActivatableCapturablePoint cp = points.FirstOrDefault(a => GeomHelper.GetDistance(player.Agent.Position.Translation, a.Prop.Position.Translation) < 20);
                if (cp != null)
                {
                    BelroTo.Raid.PingsManager.OnPingSent(false, cp.Id);
                }
            }
            UpdateUI();
            // Counts as spawned only with an agent whose id is not -1 and which is alive.
            bool spawned = player != null && player.Agent != null && player.Agent.Id != -1 && player.Agent.IsAlive;
            // Example: with BattleBeginsTime at 130.4 and the world time at 100, this is 30.
            // Values under 1 switch the label to the "shortly" text.
            float battle_time_remaining = Mathf.Round(BattleBeginsTime - (float)World.Time);

            switch (_status)
            {
                case RaidClientStatus.NotInitialized:
                    break;
                case RaidClientStatus.WaitingForBattle:
                    if (battle_time_remaining < 1)
                    {
                        _centerLabel.Text = "The battle will begin shortly";
                    }
                    else
                    {
                        _centerLabel.Text = "The battle will begin in " + battle_time_remaining + " seconds";
                    }
                    break;
                case RaidClientStatus.Dead:
                    // Spectators hide the HUD bar and skip the rest of the dead handling.
                    RaidTeam player_team = (RaidTeam)player.Team;
                    if (player_team.Id == RaidGamemode.SPECTATORS_TEAM_ID) // this is speactator in team spoctate mode
                    {
                        _hudBar.Visible = false;
                        break;
                    }
                    _centerLabel.Text = player_team.TroopsRemainingForSpawn > 0 ? "Select A Respawn Location" : "Your Team Is Out Of Troops";

                    // Example: after a death at 50.0, the map animates in from about 53.0, and
                    // only if it is not already shown or zooming.
                    if (!_overviewMap.MapShown && !_overviewMap.ZoomInProgress && World.Time - _deathTime > DEATH_WAIT_TIME)
                    {
                        ShowMapAfterDeath(true);
                    }

                    // When an agent appears while dead, the status moves straight to Spawned.
                    if (spawned)
                    {
                        SwitchToSpawnedStatus();
                    }
                    break;
                case RaidClientStatus.Spawned:
                    // The center label shows the map hint first, then the preparation countdown,
                    // and otherwise stays hidden.
                    if (_overviewMap.MapShown)
                    {
                        _centerLabel.Visible = true;
                        _centerLabel.Text = "Press " + KeyBindingsScreen.GetKeyCodeString(MappedInputKey.Map) + " To Hide Map";
                    }
                    else if (_defendersPrepping)
                    {
                        _centerLabel.Visible = true;
                        if (battle_time_remaining < 1)
                        {
                            _centerLabel.Text = "The battle will begin shortly";
                        }
                        else
                        {
                            _centerLabel.Text = "The battle will begin in " + battle_time_remaining + " seconds";
                        }

                    }
                    else
                    {
                        _centerLabel.Visible = false;
                    }

                    if (_overviewMap.MapShown && Input.KeyClicked(KeyCode.Escape))
                    {
                        _overviewMap.HideMap();
                    }
                    // Ends the zoom-in camera once the logic camera is focused on the player's own
                    // agent.
                    if (BelroTo.Raid.LogicCamera.GetFocussedAgent() == player.Agent)
                    {
                        _overviewMap.EndZoomInCam();
                    }

                    // The map key does nothing while chat is open.
                    if (!_chatOpen && MappedInputHandler.KeyClicked(MappedInputKey.Map, true))
                    {
                        if (_overviewMap.MapShown)
                        {
                            _overviewMap.HideMap();
                        }
                        else
                        {
                            _overviewMap.ShowMap();
                        }
                    }
                    // Clearing the flag lets the spawn zoom run again in the next respawn wait.
                    if (!spawned)
                    {
                        _zoomedThisSpawn = false;
                        SwitchToDeadStatus();
                    }
                    break;
                case RaidClientStatus.WaitingForRespawn:
                    float respawn_time = Mathf.Round(RespawnTime - (float)World.Time);

                    if (spawned)
                    {
                        SwitchToSpawnedStatus();
                    }

                    // Runs once per wait. The camera animates to the respawn point raised 1 unit
                    // in Z and looks 1000 units along its forward direction at the same height.
                    // Example: at (10,20,5) with forward X of 1 and Y of 0, it looks at
                    // (1010,20,5).
                    if (respawn_time <= 2 && !_zoomedThisSpawn)
                    {
                        Vector3 npos = new Vector3(RespawnLocation.Translation.X + RespawnLocation.Forward.X * 1000, RespawnLocation.Translation.Y + RespawnLocation.Forward.Y * 1000, RespawnLocation.Translation.Z);
                        _overviewMap.AnimateToSpawn(RespawnLocation.TranslateZ(1).ClearRotation().LookAt(npos));
                        Quaternion q = RespawnLocation.TranslateZ(1).Rotation;
                        Vector3 v = q.Vector;
                        _zoomedThisSpawn = true;
                    }
                    if (respawn_time < 1)
                    {
                        _centerLabel.Text = "You will respawn shortly";
                    }
                    else
                    {
                        _centerLabel.Text = "You will respawn in " + respawn_time + " seconds";
                    }
                    break;
            }
        }
        private void UpdateUI()
        {
            // The troop counters and timer update only during Dead, Spawned and WaitingForRespawn,
            // and only outside defender preparation.
            if (_status != RaidClientStatus.NotInitialized && _status != RaidClientStatus.WaitingForBattle && _status != RaidClientStatus.BattleEnded && !_defendersPrepping)
            {
                _attackerTroops.Visible = true;
                _defenderTroops.Visible = true;
                _attackerTroopsLabel.Visible = true;
                _defenderTroopsLabel.Visible = true;
                _timeLabel.Visible = true;
                _attackerTroops.Text = RaidGamemode.AttackersTeam.TroopsRemainingForSpawn.ToString();
                _defenderTroops.Text = RaidGamemode.DefendersTeam.TroopsRemainingForSpawn.ToString();
                float timeLeft = BattleEndsTime - (float)World.Time;
                // Example: 125.6 seconds left gives a floor of 2 minutes and a remainder of 5.6,
                // which the "00" format rounds, so the label reads "02:06".
                _timeLabel.Text = string.Format("{0:00}:{1:00}", Math.Floor(timeLeft / 60), timeLeft % 60);

            }
            // Flags are created once, and only when the number of points equals the number of
            // adjacency map entries. Until both counts match, no flags exist.
            if(_pointFlags.Count == 0 && points.Count == AdjacencyMap.Map.Count)
            {

                for (int i = 0; i < points.Count; ++i)
                {
                    var p = points[i];

                    FlagIndicator flag = new FlagIndicator();
                    flag.AddNameLabel(RaidGamemode.GetPointName(p.Id), Color.White);
                    flag.MinShowDistance = 5;
                    BelroTo.Game.NewGui.Add(flag);
                    _pointFlags.Add(p.Id, flag);
                }
            }
            // Refreshes the map's up direction and the minimap details, then records when that
            // happened.
            if (_pointFlags.Count > 0 && last_map_update < World.Time+TIME_BETWEEN_UPDATES)
            {
                _overviewMap.UpdateUpDirection();
                _minimap?.InitialiseMapDetails(_overviewMap.GetSize(), _overviewMap.GetUpDirection(), _overviewMap.IsAttackerMap);
                last_map_update = (float)World.Time;
            }

            // The flags and the minimap are shown only while spawned with the overview map hidden.
            bool showIndicatorFlags = _status == RaidClientStatus.Spawned && !_overviewMap.MapShown;
            if (_minimap != null)
                _minimap.Visible = showIndicatorFlags;
            if (showIndicatorFlags)
                _minimap?.RedrawMap();
            float high_dist = 0;
            foreach (var kvp in _pointFlags)
            {
                FlagIndicator flag = kvp.Value;
                ActivatableCapturablePoint p = points.FirstOrDefault(x => x.Id == kvp.Key);
                flag.Visible = showIndicatorFlags;
                if (showIndicatorFlags)
                {
                    Vector3 ppos = p.Prop.Position.Translation;
                    ControlHelper.UpdateControlPos(flag, ppos, Vector3.Up * FLAG_HEIGHT);
                    Color color = Color.White;

                    // Measures the distance from the local agent to the point.
                    float dist = (Network.MyPlayer.Agent.Position.Translation - ppos).Length();
                    // Example with a previous maximum of 40: at distance 20, (40+10-20)/53.33
                    // gives 0.5625, and at distance 40 it gives 0.1875. The result is clamped to
                    // the range 0 to 0.75.
                    float alpha = MappedInputHandler.KeyDown(MappedInputKey.Reveal_Flags, false) || Type == RaidType.Forest || Type == RaidType.Field ? 1 : Mathf.Clamp(((_maxDistance + THRESHOLD_DISTANCE - dist) / (_maxDistance / 0.75f)), 0, 0.75f);

                    if (dist > high_dist)
                    {
                        high_dist = dist;
                    }
                    // Any capture state not listed leaves the color plain white with no alpha
                    // applied.
                    switch (AdjacencyMap.GetPointCaptureState(kvp.Key))
                    {
                        case RaidCaptureState.DefenderContested:
                            color = RaidGamemode.DefendersTeam.Color.Alpha(alpha);
                            break;
                        case RaidCaptureState.AttackerContested:
                            color = RaidGamemode.AttackersTeam.Color.Alpha(alpha);
                            break;
                        case RaidCaptureState.AttackerCaptured:
                            color = RaidGamemode.AttackersTeam.RibbonColor.Alpha(alpha);
                            break;
                        case RaidCaptureState.Assaulted:
                            color = Color.DarkGray.Alpha(alpha);
                            break;
                    }
                    flag.Status = FlagIndicator.IndicatorStatus.Active;
                    // The flag flashes while its point reports being surrounded.
                    flag.Flashing = p.FlagIsSurrounded();

                    flag.AddNameLabel(RaidGamemode.GetPointName(kvp.Key), color);
                    flag.BaseColor = color;
                }
            }
            // Next frame's alpha calculation uses this value.
            _maxDistance = high_dist;
        }

        /// <summary>
        /// Sets the client capture time to now plus the capture duration. A chat message is added
        /// only when the point's activated team is RaidGamemode.AttackersTeam, with the player name
        /// colored in that team's color.
        /// </summary>
        public void OnPointAssaulted(int point_id, int player_id)
        {
            ActivatableCapturablePoint point = BelroTo.Game.NewCapturablePointsManager.ActivatableCapturablePoints.FirstOrDefault(p => p.Id == point_id);
            point.ClientCapTime = (float)World.Time + BelroTo.Raid.GetCapturePointTime();
            int t_id = point.ActivatedTeam.Id;
            if (t_id == RaidGamemode.AttackersTeam.Id)
            {
                PlayerData player = Network.GetPlayerById(player_id).Get<PlayerData>();
                Color p_color = BelroTo.Game.Teams[t_id].Color;
                string player_name = player.GetName(p_color);
                GeneralClientMessages.AddMessage(player_name + " has assaulted point " + RaidGamemode.GetPointName(point_id) + ", it will be captured in " + BelroTo.Raid.GetCapturePointTime().ToString() + " seconds!", new GuiColor(p_color.Value));
            }
        }
        /// <summary>
        /// Before the battle starts, this initialises the map and enters Dead with no delay. In any
        /// later status it only ends defender preparation.
        /// </summary>
        public void InitMessageReceived()
        {
            if (_status == RaidClientStatus.WaitingForBattle || _status == RaidClientStatus.NotInitialized)
            {

                _overviewMap.InitialiseMap();
                SwitchToDeadStatus(true);
            }
            else
            {
                _defendersPrepping = false;
            }
        }
        /// <summary>
        /// Overwrites both counts, which UpdateUI shows on the next frame.
        /// </summary>
        public void SynchronizeTroopsPointsCount(int attackerTroops, int defenderTroops)
        {
            RaidGamemode.AttackersTeam.TroopsRemainingForSpawn = attackerTroops;
            RaidGamemode.DefendersTeam.TroopsRemainingForSpawn = defenderTroops;
        }

        /// <summary>
        /// Has no effect while the in-game menu is visible, so input stays locked under the menu.
        /// </summary>
        private void OnChatClosed(Control sender)
        {
            if (!((BattlegroundsMenu)BelroTo.Game.IngameMenu).Visable)
            {
                _chatOpen = false;
                InputHandler.InputLocked = false;
                PlayerControl.EnableControl = true;
            }
        }

        /// <summary>
        /// Locks input and disables character control unless the in-game menu is visible.
        /// </summary>
        private void OnChatOpen(Control sender)
        {
            if (!((BattlegroundsMenu)BelroTo.Game.IngameMenu).Visable)
            {
                _chatOpen = true;
                InputHandler.InputLocked = true;
                PlayerControl.EnableControl = false;
            }

        }

        /// <summary>
        /// Acts only when the local agent is missing, invalid or dead. A request goes to the server
        /// only if the team can spawn on the point and has troops left. Otherwise ownership is
        /// checked first, then troops, to choose the message.
        /// </summary>
        public void OnPointButtonClicked(int point_id)
        {
            RaidPlayerData player = Network.MyPlayer.Get<RaidPlayerData>();
            bool is_att = RaidGamemode.IsAttackersTeam(player.Team.Id);
            bool agent_null = player.Agent == null || !player.Agent.Valid || player.Agent.IsDead;
            if (agent_null && AdjacencyMap.TeamCanSpawnOnPoint(point_id, is_att) && ((RaidTeam)player.Team).TroopsRemainingForSpawn > 0)
            {
                RaidNetworkMessages.RespawnRequest.SendToServer(point_id);
            }
            else if (agent_null)
            {
                if (!AdjacencyMap.TeamCanSpawnOnPoint(point_id, is_att))
                {
                    GeneralClientMessages.AddMessage("Your team does not own this point.", GuiColor.White);
                }
                else if (((RaidTeam)player.Team).TroopsRemainingForSpawn <= 0)
                {
                    GeneralClientMessages.AddMessage("Your team has run out of Troops.", GuiColor.White);
                }
            }
        }
        /// <summary>
        /// Entering a message closes chat the same way a cancel does.
        /// </summary>
        private void OnMessageEntered(ChatPanel sender, ChatPanelMessageEnteredEventArgs e)
        {
            OnChatClosed(sender);
        }
    }
}
