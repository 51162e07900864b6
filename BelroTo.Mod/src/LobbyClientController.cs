/*
 * Runs the lobby client's HUD and input prompts as a per-frame state machine keyed on
 * _currentStatus. The constructor builds the labels, popup and XP panel, hands Update to
 * BattleEvent.BattleFrameStarted and starts in NotInitialized, where Update does nothing until
 * InitMessageReceived moves it to Dead. Each status has its own Update method, and these methods,
 * together with public entry points such as DuelAccepted and SwitchToSpawnedStatus, move the
 * client through respawning, walking around, mode entrances, duel countdowns and fights. The
 * controls, entrance indicators, CurrentOpponent, DuelStartTime and joiningOtherMode are shared
 * across these methods from frame to frame. The objective popup calls must name the objective last
 * passed to ShowObjectivePopup, or they throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Logic.Battlegrounds;
using BelroTo.Mod.Battlegrounds.Logic.Gui;
using BelroTo.Mod.Gui1.Controls.Hud;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Point = BelroTo.Sdk.Gui.Point;

namespace BelroTo.Mod
{
    class LobbyClientController
    {
        /// <summary>
        /// Supplies the sampled look-at target (agent or prop) after UpdateSampledTarget runs each
        /// Spawned frame, and holds InteractableProps, which UpdateSpawned fills on first use.
        /// </summary>
        public LobbyClientHelper ClientHelper;

        /// <summary>
        /// Update dispatches on every value here; NotInitialized is a no-op and any value outside
        /// the enum throws.
        /// </summary>
        private enum LobbyClientStatus
        {
            NotInitialized,
            Dead,
            WaitingForRespawn,
            Spawned,
            AwaitingDuel,
            DuelStarted
        };

        /// <summary>
        /// Gives the purpose text and interaction handling for props the player looks at;
        /// IFriendlyBots does the same for passive bots, keyed by their Profession.
        /// </summary>
        public InteractablePropsManager IProps;
        public InteractableFriendlyBotsManager IFriendlyBots;

        /// <summary>
        /// Duel list held by BelroTo.Lobby; it is read fresh on every access, so nothing is
        /// cached here.
        /// </summary>
        private List<DuelInstance> _duels
        {
            get { return BelroTo.Lobby.Duels; }
        }
        /// <summary>
        /// Objective last shown through ShowObjectivePopup; UpdateObjectiveCounter and
        /// HideObjectivePopup throw when their argument differs from it. Until a popup is shown it
        /// holds the enum's default value.
        /// </summary>
        private LobbyObjective _currentObjective;

        /// <summary>
        /// The labels must exist before SwitchToNotInitStatus runs at the end, because that method
        /// sets their properties and would throw a NullReferenceException on null fields.
        /// </summary>
        public LobbyClientController()
        {
            ClientHelper = new LobbyClientHelper();
            IProps = new InteractablePropsManager();
            IFriendlyBots = new InteractableFriendlyBotsManager();

            // Chat only locks and unlocks input when chat is enabled; with chat disabled none of
            // these handlers are attached.
            if (!ManualConfig.MyConfig.DisableChat)
            {
                BelroTo.Game.IngameChatModular.ChatPanel.ChatOpenned += OnChatOpen;
                BelroTo.Game.IngameChatModular.ChatPanel.MessageEntered += OnMessageEntered;
                BelroTo.Game.IngameChatModular.ChatPanel.MessageCanceled += OnChatClosed;
            }

            // The XP panel is fed directly by the XP and CP network events and is not touched
            // again in this class.
            _xpPanel = new XpPanel(BelroTo.Game.NewGui);
            BattlegroundsNetworkMessages.OnXpReceived += _xpPanel.OnXpReceived;
            BattlegroundsNetworkMessages.OnCpReceived += _xpPanel.OnCpRecieved;

            BattleEvent.BattleFrameStarted(Update);

            // The position given here is replaced by Update on every frame where the overlay is
            // visible, so it only matters before the first such frame.
            _lookAtOverlayLabel = new Label
            {
                Text = "Opponents overlay",
	            Size = new global::BelroTo.Sdk.Gui.Size(500, 100),
	            Position = new Point(200, 200),
	            ControlStyle = Gui1.Appearances.WindowThinBorderWithMinShadow,
	            ForeColor = global::BelroTo.Sdk.Color.White,
                Font = Gui1.Appearances.SongStd.Regular(40),
	            Dock = DockStyle.None,
	            Visible = false
            };

            _centerLabel = new Label
            {
                Text = "Center label",
                Size = new global::BelroTo.Sdk.Gui.Size(800, 100),
                Anchor = AnchorStyle.None,
                ControlStyle = Gui1.Appearances.WindowThinBorderWithMinShadow,
                ForeColor = global::BelroTo.Sdk.Color.White,
                Visible = false,
                Font = Gui1.Appearances.SongStd.Regular(40),
            };

            _bottomLabel = new Label
            {
                Text = "Press E to automatically spawn after dying.",
                Size = new global::BelroTo.Sdk.Gui.Size(500, 70),
                Anchor = AnchorStyle.None,
                ControlStyle = Gui1.Appearances.WindowThinBorderWithMinShadow,
                ForeColor = global::BelroTo.Sdk.Color.White,
                Visible = false,
                Font = Gui1.Appearances.SongStd.Regular(25),
            };

            _objectivePopup = new ObjectivePopup();
            _objectivePopup.Hide();

            // Centres each label horizontally and places it up from the screen bottom, using the
            // UI size read once here. On a 1920x1080 UI the centre label lands at (960-400,
            // 1080-100-200) = (560, 780) and the bottom label at (960-250, 1080-70-290) = (710,
            // 720).
            _centerLabel.Position = new Point(global::BelroTo.Sdk.Internals.UI.Size.X / 2 - _centerLabel.Size.Width / 2, global::BelroTo.Sdk.Internals.UI.Size.Y - _centerLabel.Size.Height - 200);
            _bottomLabel.Position = new Point(global::BelroTo.Sdk.Internals.UI.Size.X / 2 - _bottomLabel.Size.Width / 2, global::BelroTo.Sdk.Internals.UI.Size.Y - _bottomLabel.Size.Height - 290);

            BelroTo.Game.NewGui.Add(_lookAtOverlayLabel, _centerLabel, _bottomLabel, _objectivePopup);

            SwitchToNotInitStatus();
        }

        /// <summary>
        /// Entrances are matched by substring with Contains on the prop name, and FirstOrDefault
        /// takes the first matching prop, so only one prop per entrance type is ever used.
        /// </summary>
        public const string WAVE_ENTRANCE_PROP_NAME = "waves_mode_entrance";
        public Prop WavesModeEntrance;
        
        public const string ARENA_ENTRANCE_PROP_NAME = "arena_mode_entrance";
        public Prop ArenaModeEntrance;

        public const string TUTORIAL_ENTRANCE_PROP_NAME = "tutorial_mode_entrance";
        public Prop TutorialModeEntrance;

        /// <summary>
        /// Set through FocusObject and DefocusObject; while it is non-null, UpdateSpawned draws the
        /// waypoint indicator above it.
        /// </summary>
        public Entity FocusedObject;
        private LocationIndicator _focusedObjectIndicator;

        /// <summary>
        /// Compared with GeomHelper.GetDistance between an entrance and the player's agent; below
        /// this value the join prompt for that entrance appears.
        /// </summary>
        public const float MIN_DISTANCE_FROM_ENTRANCE = 5;

        /// <summary>
        /// Each indicator is created one frame after its entrance prop is found, so a non-null
        /// indicator means the matching entrance field is also non-null.
        /// </summary>
        private LocationIndicator _wavesEntranceIndicator;
        private LocationIndicator _arenaEntranceIndicator;
        private LocationIndicator _tutorialEntranceIndicator;

        private Label _lookAtOverlayLabel;
        private Label _bottomLabel;
        private Label _centerLabel;

        private ObjectivePopup _objectivePopup;
        private XpPanel _xpPanel;

        /// <summary>
        /// Set by DuelAccepted and cleared on cancel, loss or win. While set, it also takes first
        /// priority when Update places the overlay label.
        /// </summary>
        private Agent CurrentOpponent;

        private LobbyClientStatus _currentStatus;
        /// <summary>
        /// Engine.Time at which the countdown in UpdateAwaiting ends; it is set by DuelAccepted as
        /// the current time plus LobbyGamemode.DuelStartDelay.
        /// </summary>
        public double DuelStartTime;

        /// <summary>
        /// Leaves NotInitialized for Dead. On the next frame UpdateDead either moves straight to
        /// Spawned, if the agent is already alive, or replaces the waiting text with the respawn
        /// prompt.
        /// </summary>
        public void InitMessageReceived()
        {
            SwitchToDeadStatus();
        }
        
        /// <summary>
        /// Sets all four input and control flags back to their enabled state at once, unlike the
        /// chat handlers, which only touch two of them.
        /// </summary>
        private void ResetControlStates()
        {
            InputHandler.InputLocked = false;
            InputHandler.MousePosLocked = false;

            PlayerControl.EnableAttacks = true;
            PlayerControl.EnableControl = true;
        }

        /// <summary>
        /// When the battlegrounds menu is visible the flags are left as they are, so closing chat
        /// does not change input while the menu is open.
        /// </summary>
        private void OnChatClosed(Sdk.Gui.Control sender)
        {
            if (!((BattlegroundsMenu) BelroTo.Lobby.IngameMenu).Visable)
            {
                InputHandler.InputLocked = false;
                PlayerControl.EnableControl = true;
            }
        }

        private void OnChatOpen(Sdk.Gui.Control sender)
        {
            if (!((BattlegroundsMenu) BelroTo.Lobby.IngameMenu).Visable)
            {
                InputHandler.InputLocked = true;
                PlayerControl.EnableControl = false;
            }
        }

        /// <summary>
        /// A submitted message is handled exactly like cancelling chat, so input is unlocked either
        /// way.
        /// </summary>
        private void OnMessageEntered(ChatPanel sender, ChatPanelMessageEnteredEventArgs e)
        {
            OnChatClosed(sender);
        }

        /// <summary>
        /// Only hides the overlay; the centre label's respawn text is written by UpdateDead on the
        /// next frame.
        /// </summary>
        private void SwitchToDeadStatus()
        {
            _lookAtOverlayLabel.Visible = false;
            _currentStatus = LobbyClientStatus.Dead;
        }

        public void SwitchToSpawnedStatus()
        {
            _currentStatus = LobbyClientStatus.Spawned;
        }

        private void SwitchToNotInitStatus()
        {
            _lookAtOverlayLabel.Visible = false;
            _centerLabel.Text = "Waiting for server to obtain data";
            _centerLabel.Visible = true;
            _bottomLabel.Visible = false;
            _currentStatus = LobbyClientStatus.NotInitialized;
        }

        /// <summary>
        /// Runs the handler for the current status first, then places the overlay label, so a
        /// handler that hides the overlay this frame also skips the repositioning.
        /// </summary>
        private void Update(float time)
        {
            switch (_currentStatus)
            {
                case LobbyClientStatus.NotInitialized:
                    break;
                case LobbyClientStatus.Dead:
                    UpdateDead();
                    break;
                case LobbyClientStatus.Spawned:
                    UpdateSpawned();
                    break;
                case LobbyClientStatus.AwaitingDuel:
                    UpdateAwaiting();
                    break;
                case LobbyClientStatus.DuelStarted:
                    UpdateFighting();
                    break;
                case LobbyClientStatus.WaitingForRespawn:
                    UpdateWaitingForRespawn();
                    break;
                default:
                    throw new Exception("Wrong client state: " + _currentStatus);
            }

            // Target priority is the duel opponent, then the looked-at agent, then the looked-at
            // prop. For agents the point is 0.2 units ahead of the head bone. If none of the three
            // is set, pos stays (0,0) and the label goes to (0, 80).
            if (_lookAtOverlayLabel.Visible)
            {
                var pos = new Point();

                if (CurrentOpponent != null)
                {
                    var position = CurrentOpponent.GetBonePosition((int)Common.Common.Bones.Head);
                    pos = new Point(World.View.Project(position.Translation + position.Forward * 0.2f).XY);
                }
                else if (ClientHelper.CurrentTargetAgent != null)
                {
                    var position = ClientHelper.CurrentTargetAgent.GetBonePosition((int)Common.Common.Bones.Head);
                    pos = new Point(World.View.Project(position.Translation + position.Forward * 0.2f).XY);
                }
                else if (ClientHelper.CurrentTargetProp != null)
                {
                    var position = ClientHelper.CurrentTargetProp.Position.Translation;
                    pos = new Point(World.View.Project(position).XY);
                }
                // The projected XY is scaled by the UI size, so it is treated as a fraction of the
                // screen. For example, (0.5, 0.25) on a 1920x1080 UI gives (960, 270 + 80) = (960,
                // 350), which puts the label 80 pixels below the projected point.
                _lookAtOverlayLabel.Position = new Point(pos.X * global::BelroTo.Sdk.Internals.UI.Size.X, pos.Y * global::BelroTo.Sdk.Internals.UI.Size.Y + 80);
            }
        }

        /// <summary>
        /// Hides the entrance indicators, jumps to Spawned if the agent is already alive, and
        /// otherwise offers the respawn keys.
        /// </summary>
        private void UpdateDead()
        {
            if (_wavesEntranceIndicator != null)
            {
                _wavesEntranceIndicator.Visible = false;
            }
            if (_arenaEntranceIndicator != null)
            {
                _arenaEntranceIndicator.Visible = false;
            }
            if (_tutorialEntranceIndicator != null)
            {
                _tutorialEntranceIndicator.Visible = false;
            }

            // Casts directly, so the player's PlayerData must be a LobbyPlayerData or this throws
            // InvalidCastException.
            var lpData = (LobbyPlayerData)Network.MyPlayer.Get<PlayerData>();

            // An Id of -1 counts as having no spawned agent, even when the Agent reference is set.
            if (lpData.Agent != null && lpData.Agent.Id != -1 && lpData.Agent.IsAlive)
            {
                _currentStatus = LobbyClientStatus.Spawned;
                return;
            }

            _centerLabel.Text = "Press " + "SPACE" + " to respawn.";
            _centerLabel.Visible = true;

            // SPACE sends the respawn request with false; the LCtrl branch below sends true, and
            // its prompt text names the castle centre. Either request moves to WaitingForRespawn
            // until the agent is alive.
            if (InputHandler.KeyClicked(KeyCode.SPACE))
            {
                _centerLabel.Visible = false;
                _bottomLabel.Visible = false;
                _currentStatus = LobbyClientStatus.WaitingForRespawn;
                LobbyNetworkMessages.SendRespawn.SendToServer(false);
            }

            // The castle-centre option is only offered once the player data records at least one
            // death.
            if (lpData.HasDiedOnce)
            {
                _bottomLabel.Text = "Press LCtrl to spawn at the castle center.";
                _bottomLabel.Visible = true;
                if (InputHandler.KeyClicked(KeyCode.LCONTROL))
                {
                    _centerLabel.Visible = false;
                    _bottomLabel.Visible = false;
                    _currentStatus = LobbyClientStatus.WaitingForRespawn;
                    LobbyNetworkMessages.SendRespawn.SendToServer(true);
                }
            }
        }

        /// <summary>
        /// Each entrance is searched for every frame until it is found; because of the else-if, its
        /// indicator is added on a later frame. After that setup, the proximity checks choose
        /// between a join prompt and the normal look-at handling.
        /// </summary>
        private void UpdateSpawned()
        {
            if (WavesModeEntrance == null)
            {
                WavesModeEntrance = World.Props.FirstOrDefault(prop => prop.Name().Contains(WAVE_ENTRANCE_PROP_NAME));
            }
            else if (_wavesEntranceIndicator == null)
            {
                _wavesEntranceIndicator = new LocationIndicator { Type = LocationIndicator.IndicatorType.WavesEntrance };
                BelroTo.Game.NewGui.Add(_wavesEntranceIndicator);
            }

            if (ArenaModeEntrance == null)
            {
                ArenaModeEntrance = World.Props.FirstOrDefault(prop => prop.Name().Contains(ARENA_ENTRANCE_PROP_NAME));
            }
            else if (_arenaEntranceIndicator == null)
            {
                _arenaEntranceIndicator = new LocationIndicator { Type = LocationIndicator.IndicatorType.ArenaEntrance };
                BelroTo.Game.NewGui.Add(_arenaEntranceIndicator);
            }

            if (TutorialModeEntrance == null)
            {
                TutorialModeEntrance = World.Props.FirstOrDefault(prop => prop.Name().Contains(TUTORIAL_ENTRANCE_PROP_NAME));
            }
            else if (_tutorialEntranceIndicator == null)
            {
                _tutorialEntranceIndicator = new LocationIndicator { Type = LocationIndicator.IndicatorType.TutorialEntrance };
                BelroTo.Game.NewGui.Add(_tutorialEntranceIndicator);
            }

            if (_focusedObjectIndicator == null)
            {
                _focusedObjectIndicator = new LocationIndicator();
                _focusedObjectIndicator.Type = LocationIndicator.IndicatorType.WayPoint;
                BelroTo.Game.NewGui.Add(_focusedObjectIndicator);
            }

            // The interactable prop list is fetched once and then kept on ClientHelper.
            if (ClientHelper.InteractableProps == null)
            {
                ClientHelper.InteractableProps = IProps.GetInteractableProps();
            }

            var agent = Network.MyPlayer.Agent;

            // The agent is read without a null check here, so this status assumes the local player
            // has an agent.
            if (agent.IsDead)
            {
                SwitchToDeadStatus();
                return;
            }

            if (FocusedObject != null)
            {
                _focusedObjectIndicator.Visible = true;
                _focusedObjectIndicator.UpdateControlPos(FocusedObject.Position.Translation, new Vector3(0, 0, 2), false);
            }
            else
            {
                _focusedObjectIndicator.Visible = false;
            }

            // A missing entrance gets a distance of 9999, far above MIN_DISTANCE_FROM_ENTRANCE, so
            // its branch never fires. When the player is near several entrances, the order of the
            // branches gives waves priority over arena, and arena over tutorial.
            var wavesPropDistance = WavesModeEntrance != null ? GeomHelper.GetDistance(WavesModeEntrance.Position.Translation, agent.Position.Translation, false) : 9999f;
            var arenaPropDistance = ArenaModeEntrance != null ? GeomHelper.GetDistance(ArenaModeEntrance.Position.Translation, agent.Position.Translation, false) : 9999f;
            var tutorialPropDistance = TutorialModeEntrance != null ? GeomHelper.GetDistance(TutorialModeEntrance.Position.Translation, agent.Position.Translation, false) : 9999f;
            if (wavesPropDistance < MIN_DISTANCE_FROM_ENTRANCE)
            {
                if (_wavesEntranceIndicator != null) _wavesEntranceIndicator.Visible = false;
                _centerLabel.Visible = true;
                // Once a join has started, the prompt and key check are skipped so the request is
                // not sent again. The second and third SwitchServer callbacks clear the flag, and
                // the first one updates the overlay text and sends PlayerEnterMode.
                if (!joiningOtherMode)
                {
                    _centerLabel.Text = "Press " + Helper.GetMappingName(MappedInputKey.Interact) + " to join Hold Your Ground.";
                    if (MappedInputHandler.KeyClicked(MappedInputKey.Interact))
                    {
                        joiningOtherMode = true;
                        _centerLabel.Text = "Waiting for Hold Your Ground to start";
                        BelroTo.SwitchServer(BelroTo.LastConnectedDataCenterID, ServerType.HYG, () =>
                        {
                            _lookAtOverlayLabel.Text = "Joining";
                            LobbyNetworkMessages.PlayerEnterMode.SendToServer();
                        }, () =>
                        {
                            joiningOtherMode = false;
                        }, () =>
                        {
                            joiningOtherMode = false;
                        }, BelroTo.WhenToEndGameMode.AfterSuccess, KeyCode.ESCAPE);
                        // Returning skips the rest of this frame once the switch request is made.
                        return;
                    }
                }
            }
            else if (arenaPropDistance < MIN_DISTANCE_FROM_ENTRANCE)
            {
                if (_arenaEntranceIndicator != null) _arenaEntranceIndicator.Visible = false;
                _centerLabel.Visible = true;
                if (!joiningOtherMode)
                {
                    _centerLabel.Text = "Press " + Helper.GetMappingName(MappedInputKey.Interact) + " to join The Arena.";
                    if (MappedInputHandler.KeyClicked(MappedInputKey.Interact))
                    {
                        joiningOtherMode = true;
                        _centerLabel.Text = "Waiting for The Arena to start";
                        BelroTo.SwitchServer(BelroTo.LastConnectedDataCenterID, ServerType.BattlegroundsDmArena, () =>
                        {
                            _lookAtOverlayLabel.Text = "Joining";
                            LobbyNetworkMessages.PlayerEnterMode.SendToServer();
                        }, () =>
                        {
                            joiningOtherMode = false;
                        }, () =>
                        {
                            joiningOtherMode = false;
                        }, BelroTo.WhenToEndGameMode.AfterSuccess, KeyCode.ESCAPE);
                        return;
                    }
                }
            }
            else if (tutorialPropDistance < MIN_DISTANCE_FROM_ENTRANCE)
            {
                if (_tutorialEntranceIndicator != null) _tutorialEntranceIndicator.Visible = false;
                _centerLabel.Visible = true;
                if (!joiningOtherMode)
                {
                    _centerLabel.Text = "Press " + Helper.GetMappingName(MappedInputKey.Interact) + " to enter The Tutorial.";
                    if (MappedInputHandler.KeyClicked(MappedInputKey.Interact))
                    {
                        joiningOtherMode = true;
                        _centerLabel.Text = "Waiting for The Tutorial to start";
                        // The tutorial starts a local server with the player's character id
                        // instead of calling SwitchServer, so no callback clears joiningOtherMode
                        // on this path.
                        LobbyNetworkMessages.PlayerEnterMode.SendToServer();
                        TutorialGamemode.StartLocalServer(Network.MyPlayer.Get<BattlegroundsPlayerData>().CharacterId);
                        return;
                    }
                }
            }
            else
            {
                // Away from all entrances, the centre label stays up only while a join is pending,
                // which keeps the "Waiting for ..." text visible after the player walks off.
                _centerLabel.Visible = joiningOtherMode;
                _bottomLabel.Visible = false;
                if (_wavesEntranceIndicator != null)
                {
                    _wavesEntranceIndicator.Visible = true;
                    // WavesModeEntrance is non-null here because its indicator is only ever
                    // created after the prop was found; the same holds for the other two
                    // indicators.
                    _wavesEntranceIndicator.UpdateControlPos(WavesModeEntrance.Position.Translation, new Vector3(0, 0, 2), false);
                }
                if (_arenaEntranceIndicator != null)
                {
                    _arenaEntranceIndicator.Visible = true;
                    _arenaEntranceIndicator.UpdateControlPos(ArenaModeEntrance.Position.Translation, new Vector3(0, 0, 2), false);
                }
                if (_tutorialEntranceIndicator != null)
                {
                    _tutorialEntranceIndicator.Visible = true;
                    _tutorialEntranceIndicator.UpdateControlPos(TutorialModeEntrance.Position.Translation, new Vector3(0, 0, 2), false);
                }
                ClientHelper.UpdateSampledTarget();

                // If the local player is Busy, or nothing is targeted, the overlay is hidden and
                // no interaction prompt is shown.
                var playerData = agent.GetPlayerData<LobbyPlayerData>();
                if (playerData.Hostility == LobbyHostility.Busy
                    || ClientHelper.CurrentTargetAgent == null && ClientHelper.CurrentTargetProp == null)
                {
                    _lookAtOverlayLabel.Visible = false;
                    return;
                }

                // A targeted agent takes precedence over a targeted prop in the same frame.
                if (ClientHelper.CurrentTargetAgent != null)
                {
                    UpdateLookingAtAgent();
                    return;
                }

                if (ClientHelper.CurrentTargetProp != null)
                {
                    UpdateLookingAtProp();
                    return;
                }
            }
        }

        /// <summary>
        /// Shows the prop's purpose text and passes a click of the Interact key to IProps on the
        /// same frame.
        /// </summary>
        private void UpdateLookingAtProp()
        {
            var prop = ClientHelper.CurrentTargetProp;

            _lookAtOverlayLabel.Visible = true;
            _lookAtOverlayLabel.Text = "Press " + Helper.GetMappingName(MappedInputKey.Interact) + " to " + IProps.GetInteractablePurpose(prop);
            if (MappedInputHandler.KeyClicked(MappedInputKey.Interact))
            {
                IProps.OnInteracted(prop);
            }
        }

        /// <summary>
        /// Chooses the prompt by the target's hostility. A Passive target with an Undefined
        /// profession leaves the overlay exactly as the previous frame set it.
        /// </summary>
        private void UpdateLookingAtAgent()
        {
            var target = ClientHelper.CurrentTargetAgent;
            var data = target.GetPlayerData<LobbyPlayerData>();
            switch (data.Hostility)
            {
                case LobbyHostility.Duelist:
                    UpdateLookingForDuel(target);
                    break;
                case LobbyHostility.Passive:
                    if (data.Profession != Profession.Undefined)
                    {
                        UpdateLookingAtFriendlyBot(data);
                    }
                    break;
                case LobbyHostility.Agressive:
                    _lookAtOverlayLabel.Visible = false;
                    break;
                case LobbyHostility.Busy:
                    _lookAtOverlayLabel.Visible = true;
                    _lookAtOverlayLabel.Text = "That player is busy.";
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Text and interaction both come from IFriendlyBots using the bot's Profession; the bot's
        /// agent is passed along when interacting.
        /// </summary>
        private void UpdateLookingAtFriendlyBot(LobbyPlayerData data)
        {
            _lookAtOverlayLabel.Visible = true;
            _lookAtOverlayLabel.Text = "Press " + Helper.GetMappingName(MappedInputKey.Interact) + " to " + IFriendlyBots.GetBotPurpose(data.Profession);
            if (MappedInputHandler.KeyClicked(MappedInputKey.Interact))
            {
                IFriendlyBots.OnInteracted(data.Profession, data.Agent);
            }
        }

        /// <summary>
        /// Checks in order: a dead target, then a target taking part in any duel in the lobby's
        /// list, and only then the invite prompt. Sending the invite does not change status; the
        /// countdown starts only when DuelAccepted is called.
        /// </summary>
        private void UpdateLookingForDuel(Agent target)
        {
            if (target.IsDead)
            {
                _lookAtOverlayLabel.Visible = true;
                _lookAtOverlayLabel.Text = "He lost his duel";
            }
            else if (_duels.Any(instance => instance.IsParticipant(target)))
            {
                _lookAtOverlayLabel.Visible = true;
                _lookAtOverlayLabel.Text = "Already fighting";
            }
            else
            {
                _lookAtOverlayLabel.Visible = true;
                _lookAtOverlayLabel.Text = "Press " + Helper.GetMappingName(MappedInputKey.Interact) + " to offer duel";
                if (MappedInputHandler.KeyClicked(MappedInputKey.Interact))
                {
                    LobbyNetworkMessages.InvitationToDuel.SendToServer(target.Id);
                    Game.Message("Send invitation!!!", uint.MaxValue);
                }
            }
        }

        /// <summary>
        /// Shows the countdown until DuelStartTime, then moves to DuelStarted, or to Spawned if the
        /// duel was cancelled in the meantime.
        /// </summary>
        private void UpdateAwaiting()
        {
            if (_wavesEntranceIndicator != null)
            {
                _wavesEntranceIndicator.Visible = false;
            }
            if (_arenaEntranceIndicator != null)
            {
                _arenaEntranceIndicator.Visible = false;
            }
            if (_tutorialEntranceIndicator != null)
            {
                _tutorialEntranceIndicator.Visible = false;
            }

            if (Network.MyPlayer.Agent.IsDead)
            {
                SwitchToDeadStatus();
                return;
            }

            if (CurrentOpponent != null)
            {
                // The remaining time is truncated by the int cast; with 3.7 seconds left the label
                // reads "3".
                _centerLabel.Text = "Duel with " + CurrentOpponent.Get<HumanAgentData>().PlayerData.Name +
                                    " starts in " + (int)(DuelStartTime - Engine.Time);
                _bottomLabel.Text = "Press G to cancel the duel.";
            }
            else
            {
                _centerLabel.Visible = false;
                _bottomLabel.Visible = false;
            }

            // The countdown check runs after the text update, so on the frame the time passes the
            // labels are hidden and the status changes without showing a negative number.
            if (Engine.Time > DuelStartTime)
            {
                _currentStatus = CurrentOpponent != null ? LobbyClientStatus.DuelStarted : LobbyClientStatus.Spawned;

                _centerLabel.Visible = false;
                _bottomLabel.Visible = false;
                return;
            }

            _centerLabel.Visible = true;
            _bottomLabel.Visible = true;

            // Cancelling clears CurrentOpponent before notifying the server, which sends the
            // expiry branch above to Spawned instead of DuelStarted.
            if (InputHandler.KeyClicked(KeyCode.G))
            {
                CurrentOpponent = null;
                LobbyNetworkMessages.DuelCancelled.SendToServer();
            }
        }

        /// <summary>
        /// The local player's death is checked before the opponent's. If both die in the same
        /// frame, the duel counts as lost and the status becomes Dead rather than Spawned.
        /// </summary>
        private void UpdateFighting()
        {
            if (_wavesEntranceIndicator != null)
            {
                _wavesEntranceIndicator.Visible = false;
            }
            if (_arenaEntranceIndicator != null)
            {
                _arenaEntranceIndicator.Visible = false;
            }
            if (_tutorialEntranceIndicator != null)
            {
                _tutorialEntranceIndicator.Visible = false;
            }
            if (Network.MyPlayer?.Agent != null && Network.MyPlayer.Agent.IsDead)
            {
                SwitchToDeadStatus();
                CurrentOpponent = null;
                GeneralClientMessages.AddMessage("You've lost a duel.", GuiColor.White);
            }
            else if (!CurrentOpponent.Valid || CurrentOpponent.IsDead)
            {
                GeneralClientMessages.AddMessage("Congratulations! You have won a duel!", GuiColor.White);
                CurrentOpponent = null;
                _currentStatus = LobbyClientStatus.Spawned;
            }
        }

        /// <summary>
        /// Stays in this status for as long as the agent is missing or dead; this method has no
        /// timeout.
        /// </summary>
        private void UpdateWaitingForRespawn()
        {
            if (Network.MyPlayer.Agent != null && Network.MyPlayer.Agent.IsAlive)
            {
                _currentStatus = LobbyClientStatus.Spawned;
            }
        }

        /// <summary>
        /// The starting label text uses the full delay; from the next frame UpdateAwaiting replaces
        /// it with the truncated time remaining.
        /// </summary>
        public void DuelAccepted(Agent opponent)
        {
            GeneralClientMessages.AddMessage(opponent.Get<HumanAgentData>().PlayerData.Name + " accepted your duel", GuiColor.White);
            
            _lookAtOverlayLabel.Visible = false;
            _currentStatus = LobbyClientStatus.AwaitingDuel;

            DuelStartTime = Engine.Time + LobbyGamemode.DuelStartDelay;
            _centerLabel.Text = "Duel with " + opponent.Get<HumanAgentData>().PlayerData.Name +
                                " starts in " + LobbyGamemode.DuelStartDelay;
            _centerLabel.Visible = true;
            CurrentOpponent = opponent;
        }

        /// <summary>
        /// Only posts a chat message; accepting is left to other code and this method does not
        /// change status.
        /// </summary>
        public void ReceivedDuelInvite(Agent agent)
        {
            GeneralClientMessages.AddMessage(agent.Get<HumanAgentData>().PlayerData.Name + " offered you a duel", GuiColor.White);
        }

        /// <summary>
        /// Finds the objective's entry by its first item and records it as current before showing
        /// it, so later counter updates and hides must pass the same objective.
        /// </summary>
        public void ShowObjectivePopup(LobbyObjective l_objective, int counter_max, int default_counter=0)
        {
            var data = LobbyObjectiveData.objectives.FirstOrDefault(o => o.Item1 == l_objective);
            this._currentObjective = l_objective;
            this.ShowObjectivePopup(data.Item2, data.Item3, data.Item4, counter_max, default_counter);
        }

        /// <summary>
        /// A counter_max above zero shows "default/max", so (5, 0) shows "0/5"; zero or a negative
        /// value clears the counter text.
        /// </summary>
        private void ShowObjectivePopup(string header, string content, string objective, int counter_max, int default_counter = 0)
        {
            _objectivePopup.Show();
            _objectivePopup.SetHeader(header);
            _objectivePopup.SetContent(content);
            _objectivePopup.SetObjectives(objective);
            if (counter_max > 0)
            {
                _objectivePopup.SetCounter($"{default_counter}/{counter_max}");
            }
            else
            {
                _objectivePopup.SetCounter("");
            }
                
        }

        /// <summary>
        /// Unlike ShowObjectivePopup, this always writes "counter/max", even when counter_max is
        /// zero; for example (5, 3) shows "3/5".
        /// </summary>
        public void UpdateObjectiveCounter(LobbyObjective l_objective, int counter_max, int counter)
        {
            if (l_objective != this._currentObjective)
            {
                throw new Exception("Objective missmatch, trying to supply data from " + l_objective.ToString() + " to " + this._currentObjective.ToString());
            }
            _objectivePopup.SetCounter($"{counter}/{counter_max}");
        }

        public void HideObjectivePopup(LobbyObjective l_objective)
        {
            if(l_objective != this._currentObjective)
            {
                throw new Exception("Objective missmatch, trying to close objective " + l_objective.ToString() + " instead of " + this._currentObjective.ToString());
            }
            _objectivePopup.Hide();
        }

        /// <summary>
        /// Replaces any earlier focus without a check; only DefocusObject compares against the
        /// current one.
        /// </summary>
        public void FocusObject(Entity e)
        {
            FocusedObject = e;
        }

        /// <summary>
        /// Clears the focus only when e is the same focused reference; otherwise it shows an
        /// in-game message and keeps the current focus.
        /// </summary>
        public void DefocusObject(Entity e)
        {
            if (FocusedObject == e)
            {
                FocusedObject = null;
            }
            else
            {
                Game.Message("Trying to defocus object that isn't current focus?", uint.MaxValue);
            }
        }

        /// <summary>
        /// Set when an entrance interaction starts. While true, it suppresses the join prompts and
        /// keeps the centre label visible in UpdateSpawned.
        /// </summary>
        private bool joiningOtherMode = false;
    }
}
