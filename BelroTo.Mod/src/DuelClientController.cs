/*
 * Runs the client side of a mode made of open-world duels plus two mini-games, "Hold Your Ground"
 * waves and The Arena, driving prompts, key handling and network requests from one per-frame
 * Update. The constructor registers Update with BattleEvent.BattleFrameStarted. Each frame, Update
 * polls the master server for imminent scheduled battles, shows a join notification or a
 * not-signed-up prompt, then dispatches on Status. The states form a cycle: NotInitialized until
 * InitMessageReceived moves to Dead; Dead sends a respawn request and moves to WaitingForRespawn;
 * that becomes Spawned once the agent is alive; a duel goes AwaitingDuel, then DuelStarted, then
 * back to Spawned or Dead. Three shared labels (_centerLabel, _bottomLabel, _opponentOverlayLabel)
 * are reused by every state, and each state handler sets its own text and visibility on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.Gui1;
using BelroTo.Mod.Gui1.Controls.Hud;
using static BelroTo.Mod.Utils.MasterServer;
using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Mod.Battlegrounds.Logic.Battlegrounds;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Label = BelroTo.Sdk.Gui.Label;
using Mathf = BelroTo.Sdk.Internals.Mathf;
using Network = BelroTo.Sdk.Internals.Network.Network;
using Size = BelroTo.Sdk.Gui.Size;

namespace BelroTo.Mod
{
    internal class DuelClientController
    {
        private static Vector2Int ScreenSize => UI.Size;
        /// <summary>
        /// Read in UpdateLookingForDuel to tell whether the targeted agent is already a participant
        /// in some duel.
        /// </summary>
        private List<DuelInstance> _duels => BelroTo.Duel.Duels;

        public DuelClientStatus Status;
        /// <summary>
        /// Threshold on 1 - dot(forward, direction to target). A target passes when the dot is at
        /// least 0.75, which is roughly within 41 degrees of the facing direction.
        /// </summary>
        private const float MAX_DOT = 0.25f;

        /// <summary>
        /// Set only by pressing E while dead in Duel mode and never cleared in this class, so every
        /// later Duel death sends a respawn request on the first dead frame.
        /// </summary>
        public bool AutoRespawning;
        public double GameModeStart;

        /// <summary>
        /// Matched with Contains, so any prop whose name includes this text qualifies, and the
        /// first one in World.Props order is used.
        /// </summary>
        public const string WAVE_ENTRANCE_PROP_NAME = "waves_mode_entrance";
        public Prop WavesModeEntrance;

        public const string ARENA_ENTRANCE_PROP_NAME = "arena_mode_entrance";
        public Prop ArenaModeEntrance;

        /// <summary>
        /// Distance in world units. Within this range of an entrance, the join prompt replaces duel
        /// targeting, and the waves entrance is checked before the arena one.
        /// </summary>
        private const float MIN_DISTANCE_FROM_ENTRANCE = 5f;

        private LocationIndicator _wavesEntranceIndicator;

        private LocationIndicator _arenaEntranceIndicator;

        private Label _opponentOverlayLabel;
        private Label _centerLabel;
        private Label _bottomLabel;

        /// <summary>
        /// Built once in the constructor. Only its Group is changed later, being rewritten to the
        /// local agent's id plus one on each looking-for-duel frame.
        /// </summary>
        private PhysicsFilter _physicsQueryFilter;

        /// <summary>
        /// Absolute Engine.Time at which the accepted duel begins, set by DuelAccepted and compared
        /// in UpdateAwaiting.
        /// </summary>
        public double DuelStartTime;
        /// <summary>
        /// Set by DuelAccepted and also by UpdateLookingForDuel whenever a target is picked, so the
        /// overlay label in Update follows whichever agent is currently targeted.
        /// </summary>
        public Agent CurrentOpponent;

        private Battlegrounds.Logic.Gui.XpPanel _xpPanel;

        public int CurrentWave;
        public bool WaveStarted;

        /// <summary>
        /// Absolute World.Time of the next wave when it is zero or above. A negative value is
        /// stored unchanged and makes UpdateDead show the "Spawn to begin" text instead of a
        /// countdown.
        /// </summary>
        public float NextWaveTime;

        public int CurrentWavePopulation;
        /// <summary>
        /// Seconds of World.Time a dead Arena player may wait before the client sends a left-arena
        /// message.
        /// </summary>
        private const float AFK_TIME = 20f;

        public int CurrentArenaPopulation;
        /// <summary>
        /// Absolute World.Time after which a dead Arena player may press SPACE. ArenaAFKTime is an
        /// absolute deadline kept AFK_TIME after it.
        /// </summary>
        public double ArenaRespawnTime;
        public double ArenaAFKTime;

        // scheduler
        private double lastBattleEventFetch;
        /// <summary>
        /// Shown while a qualifying event the player is committed to is open; F6 then opens the
        /// Battles screen with that event.
        /// </summary>
        private BattleSchedulerNotificationView _schedulerNotification;
        /// <summary>
        /// Null until the first successful fetch. Each successful response replaces the whole list,
        /// and a failed response keeps the previous one.
        /// </summary>
        private List<BattleSchedulerImminentEventDto> scheduledEvents;
        /// <summary>
        /// -1 is a sentinel that Update replaces with Engine.Time on its first frame, so the
        /// initial prompt stays up for 30 seconds from then.
        /// </summary>
        private double lastNotSignedUpPrompt = -1;
        /// <summary>
        /// Recomputed on every frame that has a cached event list; -1 means nothing to join.
        /// </summary>
        private long _eventToJoin;
        private Label _schedulerNotSignedUpPrompt;
        /// <summary>
        /// Only the presence of a key matters (values are always true). It limits the not-signed-up
        /// prompt to once per event id and is also marked when a committed event is found.
        /// </summary>
        private Dictionary<long, bool> promptShownForEvents = new Dictionary<long, bool>();

        public DuelClientController()
        {
            // Clears any input or attack lock left by earlier UI before this mode starts.
            ResetControlStates();
            GameModeStart = World.Time;
            // Chat handlers are attached only when chat is enabled, so with chat disabled, opening
            // chat never locks input here.
            if (!ManualConfig.MyConfig.DisableChat)
            {
                BelroTo.Game.IngameChatModular.ChatPanel.ChatOpenned += OnChatOpen;
                BelroTo.Game.IngameChatModular.ChatPanel.MessageEntered += OnMessageEntered;
                BelroTo.Game.IngameChatModular.ChatPanel.MessageCanceled += OnChatClosed;
            }


            _xpPanel = new Battlegrounds.Logic.Gui.XpPanel(BelroTo.Game.NewGui);
            // The XP panel receives XP and CP updates directly from the battlegrounds network
            // events, without going through Update.
            BattlegroundsNetworkMessages.OnXpReceived += _xpPanel.OnXpReceived;
            BattlegroundsNetworkMessages.OnCpReceived += _xpPanel.OnCpRecieved;

            _physicsQueryFilter = PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.Agent, PhysicsQueryFlags.None, 0u, PhysicsFilterType.OR);
            BattleEvent.BattleFrameStarted(Update, true);
            // Far in the past, so the first Update sees more than 300 seconds elapsed for any
            // nonnegative Engine.Time and fetches scheduled events at once.
            lastBattleEventFetch = -1000;

            _opponentOverlayLabel = new Label
            {
                Text = "Opponents overlay",
                Size = new Size(500f, 100f),
                Position = new Point(200f, 200f),
                ControlStyle = Appearances.WindowThinBorderWithMinShadow,
                ForeColor = Color.White,
                Font = Appearances.SongStd.Regular(40f),
                Dock = DockStyle.None,
                Visible = false
            };
            _centerLabel = new Label
            {
                Text = "Center label",
                Size = new Size(800f, 100f),
                Anchor = AnchorStyle.None,
                ControlStyle = Appearances.WindowThinBorderWithMinShadow,
                ForeColor = Color.White,
                Visible = false,
                Font = Appearances.SongStd.Regular(40f)
            };
            _bottomLabel = new Label
            {
                Text = "Press E to automatically spawn after dying.",
                Size = new Size(500f, 70f),
                Anchor = AnchorStyle.None,
                ControlStyle = Appearances.WindowThinBorderWithMinShadow,
                ForeColor = Color.White,
                Visible = false,
                Font = Appearances.SongStd.Regular(25f)
            };

            // Centres horizontally and places the label 200 px above the bottom edge. On a
            // 1920x1080 screen this gives x = (1920 - 800) / 2 = 560 and y = 1080 - 100 - 200 =
            // 780.
            _centerLabel.Position = new Point((ScreenSize.X - _centerLabel.Size.Width) / 2f, (ScreenSize.Y - _centerLabel.Size.Height) - 200f);
            // Same centring for the 500x70 label. On 1920x1080, x = 710 and y = 1080 - 70 - 290 =
            // 720, so it sits just above the center label.
            _bottomLabel.Position = new Point((ScreenSize.X - _bottomLabel.Size.Width) / 2f, (ScreenSize.Y - _bottomLabel.Size.Height) - 290f);

            // battle sched notification
            _schedulerNotification = new BattleSchedulerNotificationView();
            _schedulerNotification.Anchor = AnchorStyle.Bottom;
            // Pins the notification to the bottom-right corner using its own size.
            _schedulerNotification.Position = new Point(ScreenSize.X - _schedulerNotification.Size.Width, ScreenSize.Y - _schedulerNotification.Size.Height);
            _schedulerNotification.Visible = false;

            // battle sched not signed up prompt
            _schedulerNotSignedUpPrompt = new Label();
            _schedulerNotSignedUpPrompt.Font = Appearances.SongStd.Regular(20f);
            _schedulerNotSignedUpPrompt.TextSizing = TextSizing.PreventCut;
            _schedulerNotSignedUpPrompt.Size = new Size(500, 60);
            _schedulerNotSignedUpPrompt.Dock = DockStyle.None;
            _schedulerNotSignedUpPrompt.Anchor = AnchorStyle.Bottom;
            // Occupies the same 500x60 bottom-right spot as the notification. Update hides this
            // prompt whenever the notification is shown.
            _schedulerNotSignedUpPrompt.Position = new Point(ScreenSize.X - 500, ScreenSize.Y - 60);
            _schedulerNotSignedUpPrompt.TextAlign = Alignment.MiddleCenter;
            _schedulerNotSignedUpPrompt.ForeColor = Colors.DimWhite;
            _schedulerNotSignedUpPrompt.ControlStyle = Appearances.WindowThinBorderWithMinShadow;
            _schedulerNotSignedUpPrompt.Text = "Go to the Battles menu to see upcoming events";
            // Starts visible; Update hides it once 30 seconds pass since lastNotSignedUpPrompt.
            _schedulerNotSignedUpPrompt.Visible = true;

            BelroTo.Game.NewGui.Add(_opponentOverlayLabel, 
                _centerLabel, 
                _bottomLabel, 
                _schedulerNotification, 
                _schedulerNotSignedUpPrompt);
            // Update does only scheduler work and overlay positioning until InitMessageReceived
            // moves the state to Dead.
            SwitchToNotInitStatus();
        }

        private void ResetControlStates()
        {
            InputHandler.InputLocked = false;
            InputHandler.MousePosLocked = false;
            PlayerControl.EnableAttacks = true;
            PlayerControl.EnableControl = true;
        }

        /// <summary>
        /// Skips unlocking while the Battlegrounds menu is visible, so the menu keeps its own input
        /// lock. The cast throws InvalidCastException if IngameMenu is another type.
        /// </summary>
        private void OnChatClosed(Control sender)
        {
            if (!((BattlegroundsMenu) BelroTo.Duel.IngameMenu).Visable)
            {
                InputHandler.InputLocked = false;
                PlayerControl.EnableControl = true;
            }
        }

        /// <summary>
        /// Locks movement and input while typing, unless the Battlegrounds menu already owns input.
        /// </summary>
        private void OnChatOpen(Control sender)
        {
            if (!((BattlegroundsMenu) BelroTo.Duel.IngameMenu).Visable)
            {
                InputHandler.InputLocked = true;
                PlayerControl.EnableControl = false;
            }
        }

        /// <summary>
        /// Sending a message closes the chat, so it goes through the same unlock path.
        /// </summary>
        private void OnMessageEntered(ChatPanel sender, ChatPanelMessageEnteredEventArgs e)
        {
            OnChatClosed(sender);
        }

        /// <summary>
        /// Updates the cached copy of a scheduled event so the next Update can switch from the
        /// not-signed-up prompt to the join notification without a refetch. Only Committed counts
        /// as approved. Without a cached list or a matching id, nothing changes.
        /// </summary>
        public void RefreshEventStatus(BattleSchedulerEventDto @event)
        {
            var localEvent = scheduledEvents?.FirstOrDefault(local => local.Id == @event.Id);
            if (localEvent != null)
            {
                localEvent.QueryingPlayerApproved = @event.QueryingPlayerStatus == ScheduledEventPlayerStatus.Committed;
            }
        }

        /// <summary>
        /// Runs scheduler checks first, then the per-state handler, then repositions the opponent
        /// overlay, so the overlay uses the visibility the handler just set.
        /// </summary>
        private void Update(float time)
        {
            if (lastNotSignedUpPrompt == -1)
                lastNotSignedUpPrompt = Engine.Time;
            // Refetches at most once every 300 seconds of Engine.Time. The reply arrives in a
            // callback, so scheduledEvents may change between frames.
            if (Engine.Time - lastBattleEventFetch > 300)
            {
                lastBattleEventFetch = Engine.Time;
                My.MasterServer.Get("api/Battlegrounds/BattleScheduler/GetImminentEvents?minutesAhead=30", typeof(List<BattleSchedulerImminentEventDto>), task =>
                    {
                        if (task.Response.IsSuccessStatusCode)
                        {
                            scheduledEvents = (List<BattleSchedulerImminentEventDto>)task.Data;
                        }
                    }
                );
            }

            // Hides the prompt 30 seconds after it was last shown by the code below.
            if (Engine.Time - lastNotSignedUpPrompt > 30)
            {
                _schedulerNotSignedUpPrompt.Visible = false;
            }

            if (scheduledEvents != null)
            {
                // Reset each pass so the notification hides when no event qualifies any more.
                _eventToJoin = -1;
                foreach (var ev in scheduledEvents)
                {
                    // An event qualifies when it starts within the next minute or has already
                    // started, and ends more than 15 minutes from now. For example, an event that
                    // began 10 minutes ago and ends in 20 qualifies, while one ending in 10 does
                    // not.
                    if (ev.WhenUtc < DateTime.UtcNow.AddMinutes(1))
                    {
                        if (ev.EndUtc > DateTime.UtcNow.AddMinutes(15))
                        {
                            // The first committed qualifying event wins, and break stops the scan.
                            // Events after it in the list are not examined on that frame.
                            if (ev.QueryingPlayerApproved)
                            {
                                _schedulerNotification.Visible = true;
                                _eventToJoin = ev.Id;
                                _schedulerNotSignedUpPrompt.Visible = false;
                                promptShownForEvents[ev.Id] = true;
                                break;
                            }
                            else if (!promptShownForEvents.ContainsKey(ev.Id) && ev.DataCenterName == BelroTo.ConnectedServerDataCenterName)
                            {
                                lastNotSignedUpPrompt = Engine.Time;
                                promptShownForEvents[ev.Id] = true;
                                _schedulerNotSignedUpPrompt.Text = $"A {(ev.ServerType == ServerType.Skirmish ? "Skirmish" : "Conquest")} is starting, go to the Battles menu to see events";
                                _schedulerNotSignedUpPrompt.Visible = true;
                            }
                        }
                    }
                }


                // Ids of zero or below are treated as no event to join.
                if (_eventToJoin <= 0)
                {
                    _schedulerNotification.Visible = false;
                }
                else
                {
                    // Opens the barracks, sets the event to join, and then shows the Battles
                    // screen, in that order.
                    if (Input.KeyClicked(KeyCode.F6))
                    {
                        My.Barracks.Show("");
                        My.Barracks.BattleSchedulerController.JoinEventOnOpen = _eventToJoin;
                        My.Barracks.ShowBattlesScreen(true);
                    }
                }
            }
            switch (Status)
            {
                case DuelClientStatus.Dead:
                    UpdateDead();
                    break;
                case DuelClientStatus.Spawned:
                    UpdateSpawned();
                    break;
                case DuelClientStatus.AwaitingDuel:
                    UpdateAwaiting();
                    break;
                case DuelClientStatus.DuelStarted:
                    UpdateFighting();
                    break;
                case DuelClientStatus.WaitingForRespawn:
                    UpdateWaitingForRespawn();
                    break;
                case DuelClientStatus.NotInitialized:
                    break;
                default:
                    // Any Status value not listed here throws on the next frame.
                    throw new Exception($"Wrong client state: {Status}");
            }

            // Projects a point 0.2 units ahead of bone 15's transform. The code multiplies the
            // projected XY by the screen size, so it treats them as fractions, and then adds 80 px
            // downward. A projection of (0.5, 0.4) on 1920x1080 lands at (960, 512).
            if (_opponentOverlayLabel.Visible && CurrentOpponent != null)
            {
                var head = CurrentOpponent.GetBonePosition(15);
                var screenPos = new Point(World.View.Project(head.Translation + head.Forward * 0.2f).XY);
                _opponentOverlayLabel.Position = new Point(screenPos.X * ScreenSize.X, screenPos.Y * ScreenSize.Y + 80f);
            }
        }

        /// <summary>
        /// Indicators are created lazily in UpdateSpawned, so they may still be null here.
        /// </summary>
        private void UpdateDead()
        {
            if(_wavesEntranceIndicator != null)
                _wavesEntranceIndicator.Visible = false;
            if (_arenaEntranceIndicator != null)
                _arenaEntranceIndicator.Visible = false;
            var data = (DuelPlayerData)Network.MyPlayer.Get<PlayerData>();
            // A live agent with a valid id means the respawn already happened, so the state
            // returns to Spawned.
            if (data.Agent != null && data.Agent.Id != -1 && data.Agent.IsAlive)
            {
                Status = DuelClientStatus.Spawned;
                return;
            }

            if (data.CurrentMiniGame == DuelPlayerData.MiniGameType.Arena)
            {
                // Once the respawn delay has passed, SPACE requests a respawn. If the player stays
                // dead past ArenaAFKTime, a left-arena message with true is sent, and both timers
                // are moved forward so it repeats at most every 20 seconds.
                if (World.Time > ArenaRespawnTime)
                {
                    _centerLabel.Text = "Press SPACE to join.";
                    _centerLabel.Visible = true;
                    _bottomLabel.Visible = false;
                    if (InputHandler.KeyClicked(KeyCode.Space))
                    {
                        Status = DuelClientStatus.WaitingForRespawn;
                        DuelNetworkMessages.SendRespawn.SendToServer(true);
                    }

                    if (World.Time > ArenaAFKTime)
                    {
                        ArenaRespawnTime = World.Time;
                        ArenaAFKTime = ArenaRespawnTime + AFK_TIME;
                        DuelArenaNetworkMessages.PlayerLeftArena.SendToServer(data.Player.Id, true);
                    }
                }
                else
                {
                    // Clamps the remaining time to 0..100 seconds and rounds up, so 3.2 seconds
                    // left displays as 4.
                    var timeUntilRespawn = Math.Ceiling(Mathf.Clamp((float)ArenaRespawnTime - (float)World.Time, 0f, 100f));
                    _centerLabel.Text = $"{timeUntilRespawn} seconds until you can respawn.";
                    _bottomLabel.Text = "Press E to exit The Arena.";
                    _centerLabel.Visible = true;
                    _bottomLabel.Visible = true;
                }
                // E always sends a left-arena message with false, whether or not the respawn delay
                // is over.
                if (InputHandler.KeyClicked(KeyCode.E))
                {
                    DuelArenaNetworkMessages.PlayerLeftArena.SendToServer(data.Player.Id, false);
                }
            }
            else if (data.CurrentMiniGame == DuelPlayerData.MiniGameType.Waves)
            {
                // Respawning is offered only between waves. During a wave, the player can only
                // watch or leave with E.
                if (!WaveStarted)
                {
                    _centerLabel.Text = $"Wave Starting! Press SPACE to join.";
                    if (NextWaveTime > 0.0f)
                    {
                        // Math.Round on the clamped remaining time, so 2.4 seconds shows 2.
                        // Midpoints use banker's rounding, so 2.5 also shows 2.
                        _bottomLabel.Text = $"Wave {CurrentWave} starts in {Math.Round(Mathf.Clamp(NextWaveTime - (float)World.Time, 0f, 100f))}.";
                    }
                    else
                    {
                        _bottomLabel.Text = "Spawn to begin Hold Your Ground.";
                    }
                    
                    _centerLabel.Visible = true;
                    _bottomLabel.Visible = true;
                    if (InputHandler.KeyClicked(KeyCode.Space))
                    {
                        _centerLabel.Visible = false;
                        _bottomLabel.Visible = false;
                        Status = DuelClientStatus.WaitingForRespawn;
                        DuelNetworkMessages.SendRespawn.SendToServer(true);
                    }
                }
                else
                {
                    _centerLabel.Text = $"Wave {CurrentWave} is currently in progress.";
                    _bottomLabel.Text = "Press E to exit Hold Your Ground.";
                    _centerLabel.Visible = true;
                    _bottomLabel.Visible = true;
                }

                if (InputHandler.KeyClicked(KeyCode.E))
                {
                    DuelWavesNetworkMessages.PlayerLeftWaves.SendToServer(data.Player.Id, false);
                }
            }
            else if (data.CurrentMiniGame == DuelPlayerData.MiniGameType.Duel)
            {
                // DiedOnce is set in SwitchToDeadStatus when a Duel death is recorded, which
                // switches the prompt to the two-option text.
                if (data.DiedOnce)
                {
                    _centerLabel.Text = "Press SPACE to spawn at your last location or ALT to spawn at a random location.";
                }
                else
                {
                    _centerLabel.Text = "Press SPACE to spawn";
                }
                _bottomLabel.Text = "Press E to automatically spawn after dying.";

                _centerLabel.Visible = true;
                _bottomLabel.Visible = true;

                // Any of these inputs, or auto-respawn, hides the labels and moves to
                // WaitingForRespawn so the request is sent only once.
                if (AutoRespawning || InputHandler.KeyClicked(KeyCode.Space) || InputHandler.KeyClicked(KeyCode.RightAlt) || InputHandler.KeyClicked(KeyCode.LeftAlt))
                {
                    _centerLabel.Visible = false;
                    _bottomLabel.Visible = false;
                    Status = DuelClientStatus.WaitingForRespawn;
                    // SPACE or auto-respawn sends false, and ALT alone sends true. If SPACE and
                    // ALT are clicked on the same frame, SPACE decides.
                    var randomSpawn = (InputHandler.KeyClicked(KeyCode.Space) || AutoRespawning);
                    DuelNetworkMessages.SendRespawn.SendToServer(!randomSpawn);
                }

                // Checked after the respawn test, so enabling auto-respawn takes effect from the
                // next frame.
                if (InputHandler.KeyClicked(KeyCode.E))
                {
                    AutoRespawning = true;
                }
            }
        }

        private void UpdateSpawned()
        {
            var agent = Network.MyPlayer.Agent;
            // Passes true only when an agent exists, because SwitchToDeadStatus reads the agent's
            // position to record where a Duel death happened.
            if (agent == null || agent.IsDead)
            {
                SwitchToDeadStatus(agent != null);
                return;
            }

            var type = agent.GetPlayerData<DuelPlayerData>().CurrentMiniGame;

            switch (type)
            {
                case DuelPlayerData.MiniGameType.Duel:
                    // Entrances and their indicators are set up on the first Duel-mode spawned
                    // frame. The Waves and Arena branches below assume these indicators already
                    // exist.
                    if (WavesModeEntrance == null)
                    {
                        WavesModeEntrance = World.Props.FirstOrDefault(p => p.Name().Contains(WAVE_ENTRANCE_PROP_NAME));
                        _wavesEntranceIndicator = new LocationIndicator();
                        _wavesEntranceIndicator.Type = LocationIndicator.IndicatorType.WavesEntrance;
                        BelroTo.Game.NewGui.Add(_wavesEntranceIndicator);

                    }
                    if (ArenaModeEntrance == null)
                    {
                        ArenaModeEntrance = World.Props.FirstOrDefault(p => p.Name().Contains(ARENA_ENTRANCE_PROP_NAME));
                        _arenaEntranceIndicator = new LocationIndicator();
                        _arenaEntranceIndicator.Type = LocationIndicator.IndicatorType.ArenaEntrance;
                        BelroTo.Game.NewGui.Add(_arenaEntranceIndicator);
                    }

                    var waveDistance = GeomHelper.GetDistance(WavesModeEntrance.Position.Translation, Network.MyPlayer.Agent.Position.Translation);
                    var arenaDistance = GeomHelper.GetDistance(ArenaModeEntrance.Position.Translation, Network.MyPlayer.Agent.Position.Translation);

                    // Waves is checked first, so when both entrances are within range, only the
                    // waves prompt appears.
                    if (waveDistance < MIN_DISTANCE_FROM_ENTRANCE)
                    {
                        UpdateEnterWaves();
                        _wavesEntranceIndicator.Visible = false;
                    }
                    else if (arenaDistance < MIN_DISTANCE_FROM_ENTRANCE)
                    {
                        UpdateEnterArena();
                        _arenaEntranceIndicator.Visible = false;
                    }
                    else
                    {
                        UpdateLookingForDuel();
                        _wavesEntranceIndicator.Visible = true;
                        _arenaEntranceIndicator.Visible = true;

                        // Keeps each indicator on screen over its entrance, offset 2 units on z.
                        ControlHelper.UpdateControlPos(_wavesEntranceIndicator, WavesModeEntrance.Position.Translation, new Vector3(0.0f, 0.0f, 2f), false);
                        ControlHelper.UpdateControlPos(_arenaEntranceIndicator, ArenaModeEntrance.Position.Translation, new Vector3(0.0f, 0.0f, 2f), false);
                    }
                    break;
                case DuelPlayerData.MiniGameType.Waves:
                    UpdateWaves();
                    _wavesEntranceIndicator.Visible = false;
                    _arenaEntranceIndicator.Visible = false;
                    break;
                case DuelPlayerData.MiniGameType.Arena:
                    UpdateArena();
                    _wavesEntranceIndicator.Visible = false;
                    _arenaEntranceIndicator.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// Converts a relative wait into an absolute World.Time. For example, 12 seconds received
        /// at World.Time 100 stores 112, while a negative value is kept as-is to mean no countdown.
        /// </summary>
        public void UpdateWavesStatus(int current_wave, bool started, float time_til_next_wave)
        {
            CurrentWave = current_wave;
            WaveStarted = started;
            NextWaveTime = time_til_next_wave >= 0 ? time_til_next_wave + (float)World.Time : time_til_next_wave;
        }

        /// <summary>
        /// Before a wave, shows the countdown; a negative or past NextWaveTime clamps to 0.
        /// </summary>
        private void UpdateWaves()
        {
            if (WaveStarted)
            {
                _centerLabel.Visible = false;
            }
            else
            {
                _centerLabel.Visible = true;
                _centerLabel.Text = $"Wave {CurrentWave} starts in {Math.Round(Mathf.Clamp(NextWaveTime - (float)World.Time, 0f, 100f))}";
            }
            _bottomLabel.Visible = false;
        }

        private void UpdateArena()
        {
            _centerLabel.Visible = false;
            _bottomLabel.Visible = false;
        }

        private void UpdateEnterWaves()
        {
            _centerLabel.Visible = true;

            // The cap of 15 is only used for display here. The join request below is sent on
            // Interact even when the text says full.
            if (CurrentWavePopulation < 15)
            {
                _centerLabel.Text = $"Press {Helper.GetMappingName(MappedInputKey.Interact)} to join Hold Your Ground! ({CurrentWavePopulation}/{15}) Playing";
                _bottomLabel.Text = $"You will need to respawn when the wave starts.";
                _bottomLabel.Visible = true;
            }
            else
            {
                _centerLabel.Text = $"Hold Your Ground is currently full.";
                _bottomLabel.Visible = false;
            }

            _opponentOverlayLabel.Visible = false;

            if (MappedInputHandler.KeyClicked(MappedInputKey.Interact))
            {
                DuelWavesNetworkMessages.PlayerRequestJoinWaves.SendToServer();
                SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_join_battle"].GetSound());
            }
        }

        private void UpdateEnterArena()
        {
            _centerLabel.Visible = true;
            // Same display-only cap, at 50 players for the Arena.
            if (CurrentArenaPopulation < 50)
            {
                _centerLabel.Text = $"Press {Helper.GetMappingName(MappedInputKey.Interact)} to join The Arena! ({CurrentArenaPopulation}/{50}) Playing";
            }
            else
            {
                _centerLabel.Text = $"The Arena is currently full.";
            }

            _bottomLabel.Visible = false;
            _opponentOverlayLabel.Visible = false;

            if (MappedInputHandler.KeyClicked(MappedInputKey.Interact))
            {
                DuelArenaNetworkMessages.PlayerRequestJoinArena.SendToServer();
                SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_join_battle"].GetSound());
            }
        }
        /// <summary>
        /// Tests one agent from the same mini-game per frame, cycling with sampleIndex, and keeps
        /// the best candidate in agentHit across frames. A new sample replaces the current target
        /// only if it is both more centred and closer. The current target is re-validated every
        /// frame.
        /// </summary>
        private void UpdateLookingForDuel()
        {
            _centerLabel.Visible = false;
            _bottomLabel.Visible = false;

            _physicsQueryFilter.Group = (uint)(Network.MyPlayer.Agent.Id + 1);
            var forwardRay = Network.MyPlayer.Agent.GetBonePosition(15);

            var myAgent = Network.MyPlayer.Agent;

            // Wraps the index when the number of eligible agents has shrunk since the last frame.
            if (sampleIndex >= World.Agents.Where(agent => DuelPlayerData.AgentsSameMiniGame(agent, myAgent)).Count())
                sampleIndex = 0;

            var sampleAgent = World.Agents.Where(agent => DuelPlayerData.AgentsSameMiniGame(agent, myAgent)).ElementAt(sampleIndex);

            if (sampleAgent != myAgent)
            {
                var relativePos = sampleAgent.Position.Translation - myAgent.Position.Translation;

                var dotProd = myAgent.Position.Forward.Dot(relativePos.Normalize());

                // A candidate needs a valid id, must be alive, within 5 units, and inside the
                // MAX_DOT cone.
                if (sampleAgent.Id != -1 && sampleAgent.IsAlive && relativePos.Length() < 5f && 1f - dotProd <= MAX_DOT)
                {
                    if (agentHit == null || agentHit.Id == -1 || agentHit.IsDead)
                    {
                        agentHit = sampleAgent;
                    }
                    else
                    {
                        var oldRelativePos = agentHit.Position.Translation - myAgent.Position.Translation;
                        var oldDotProd     = myAgent.Position.Forward.Dot(oldRelativePos.Normalize());

                        // Both conditions must hold, so a target that is closer but less centred
                        // does not displace the current one.
                        if (1f - oldDotProd > 1f - dotProd && oldRelativePos.Length() > relativePos.Length())
                        {
                            agentHit = sampleAgent;
                        }
                    }
                }
            }

            // Drops a target that walked out of range, turned out of the cone, died, or lost its
            // id, even on frames when it was not the sample.
            if (agentHit != null && agentHit.Id != -1 && agentHit.IsAlive)
            {
                var relativePos = agentHit.Position.Translation - myAgent.Position.Translation;

                var dotProd = myAgent.Position.Forward.Dot(relativePos.Normalize());

                if (relativePos.Length() > 5f || ((1f - dotProd) > MAX_DOT))
                {
                    agentHit = null;
                }
            }
            else
            {
                agentHit = null;
            }

            sampleIndex++;
            // Targeting is suppressed while the chest-opening label is showing.
            if (agentHit != null && BelroTo.Game.ChestManager != null && !BelroTo.Game.ChestManager.OpeningLabel.Visible)
            {
                // Stored before the invite so the overlay in Update tracks this agent.
                CurrentOpponent = agentHit;
                if (agentHit.IsDead)
                {
                    return;
                }
                if (_duels.Any(instance => instance.IsParticipant(agentHit)))
                {
                    _opponentOverlayLabel.Visible = true;
                    _opponentOverlayLabel.Text = "Already fighting";
                    return;
                }
                _opponentOverlayLabel.Visible = true;
                _opponentOverlayLabel.Text = "Press " + Helper.GetMappingName(MappedInputKey.Interact) + " to offer duel";

                if (MappedInputHandler.KeyClicked(MappedInputKey.Interact))
                {
                    // Sends the invite by agent id. Acceptance comes back through DuelAccepted.
                    DuelNetworkMessages.InvitationToDuel.SendToServer(agentHit.Id);
                    Game.Message("Send invitation!!!", uint.MaxValue);
                }
            }
            else
            {
                _opponentOverlayLabel.Visible = false;
            }
        }

        private void UpdateAwaiting()
        {
            _wavesEntranceIndicator.Visible = false;
            _arenaEntranceIndicator.Visible = false;

            if (Network.MyPlayer.Agent.IsDead)
            {
                SwitchToDeadStatus(true);
                return;
            }
            // The int cast truncates, so 2.9 seconds left shows 2.
            _centerLabel.Text = $"Duel with {(CurrentOpponent.Get<HumanAgentData>()).PlayerData.Name} starts in {(int)(DuelStartTime - Engine.Time)}";
            _bottomLabel.Text = "Press G to cancel the duel.";
            // When the start time is reached, the labels hide and fighting begins on the next
            // frame's dispatch.
            if (Engine.Time > DuelStartTime)
            {
                Status = DuelClientStatus.DuelStarted; 
                _centerLabel.Visible = false;
                _bottomLabel.Visible = false;
                return;
            }
            _centerLabel.Visible = true;
            _bottomLabel.Visible = true;
            if (InputHandler.KeyClicked(KeyCode.G))
            {
                DuelNetworkMessages.DuelCancelled.SendToServer();
            }
        }

        /// <summary>
        /// Own death is checked first, so if both fighters die on the same frame, it is reported as
        /// a loss.
        /// </summary>
        private void UpdateFighting()
        {
            _wavesEntranceIndicator.Visible = false;
            if (Network.MyPlayer?.Agent != null && Network.MyPlayer.Agent.IsDead)
            {
                SwitchToDeadStatus(true);
                GeneralClientMessages.AddMessage("You've lost a duel", GuiColor.White);
                return;
            }
            // An opponent that is no longer valid, such as one who left, also counts as a win.
            if (!CurrentOpponent.Valid || CurrentOpponent.IsDead)
            {
                GeneralClientMessages.AddMessage("Congratulations! You have won a duel!", GuiColor.White);
                Status = DuelClientStatus.Spawned;
            }
        }

        private void SwitchToNotInitStatus()
        {
            _opponentOverlayLabel.Visible = false;
            _centerLabel.Text = "Wait for server to obtain data";
            _centerLabel.Visible = true;
            _bottomLabel.Visible = true;
            Status = DuelClientStatus.NotInitialized;
        }

        /// <summary>
        /// The death position is recorded only for Duel deaths that pass true. In the Arena, the
        /// first death sets only the AFK deadline and leaves ArenaRespawnTime unchanged, so the
        /// respawn prompt can appear at once. Later deaths wait 10 seconds: a death at World.Time
        /// 50 allows respawn at 60, with an AFK deadline of 80.
        /// </summary>
        private void SwitchToDeadStatus(bool updateLastDeathPosition = false)
        {
            var data = Network.MyPlayer.Get<DuelPlayerData>();
            if (updateLastDeathPosition && data.CurrentMiniGame == DuelPlayerData.MiniGameType.Duel)
            {
                data.DiedOnce = true;
                data.LastDuelDeathPosition = Network.MyPlayer.Agent.Position;
            }

            if (data.CurrentMiniGame == DuelPlayerData.MiniGameType.Arena)
            {
                if (data.DiedOnceInArena)
                {
                    ArenaRespawnTime = World.Time + 10;
                    ArenaAFKTime = ArenaRespawnTime + AFK_TIME;
                }
                else
                {
                    ArenaAFKTime = World.Time + AFK_TIME;
                    data.DiedOnceInArena = true;
                }
            }
            _opponentOverlayLabel.Visible = false;
            Status = DuelClientStatus.Dead;
        }

        /// <summary>
        /// Once the agent is alive, the camera unlocks and UpdateSpawned runs on the same frame, so
        /// prompts and indicators update without a one-frame gap.
        /// </summary>
        private void UpdateWaitingForRespawn()
        {
            if (_wavesEntranceIndicator != null)
                _wavesEntranceIndicator.Visible = false;
            if (Network.MyPlayer.Agent != null && Network.MyPlayer.Agent.IsAlive)
            {
                Status = DuelClientStatus.Spawned;
                Camera.LookDirectionLocked = false;
                UpdateSpawned();
            }
        }

        public void DuelAccepted(Agent opponent)
        {
            GeneralClientMessages.AddMessage($"{opponent.Get<HumanAgentData>().PlayerData.Name} accepted your duel", GuiColor.White);
            _opponentOverlayLabel.Visible = false;
            Status = DuelClientStatus.AwaitingDuel;
            // Absolute start time; UpdateAwaiting counts down to it and overwrites this label text
            // on the next frame.
            DuelStartTime = Engine.Time + DuelGamemode.DuelStartDelay;
            _centerLabel.Text = $"Duel with {(opponent.Get<HumanAgentData>()).PlayerData.Name} starts in {DuelGamemode.DuelStartDelay}";
            _centerLabel.Visible = true;
            CurrentOpponent = opponent;
        }

        public void ReceivedDuelInvite(Agent agent)
        {
            GeneralClientMessages.AddMessage($"{agent.Get<HumanAgentData>().PlayerData.Name} offered you a duel", GuiColor.White);
        }

        /// <summary>
        /// Leaves NotInitialized without recording a death position, so the player starts at the
        /// spawn prompt.
        /// </summary>
        public void InitMessageReceived()
        {
            SwitchToDeadStatus();
        }

        /// <summary>
        /// Persists across frames so each call samples the next eligible agent.
        /// </summary>
        private int sampleIndex;
        /// <summary>
        /// The current duel target candidate, kept between frames and cleared whenever it fails
        /// validation.
        /// </summary>
        private Agent agentHit;
    }
}
