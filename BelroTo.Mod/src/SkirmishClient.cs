/*
 * Client-side HUD and respawn flow for the Skirmish mode. Initialize resets input locks, registers
 * Update for every battle frame, and builds the score bar, center label and flag indicator. It
 * also hooks XP messages, point-activation coloring and auto sign-up. Each frame, CheckPlayerInput
 * derives from the shared round status whether the local player may respawn, shows one center
 * message, moves the flag indicator, and sends a spawn request when Space is pressed. Round status
 * and start time are forwarded to the Skirmish game mode, so there is only one copy of that state.
 */
using BelroTo.Mod;
using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Mod.Battlegrounds.Logic.Battlegrounds;
using BelroTo.Mod.Battlegrounds.Logic.Commands;
using BelroTo.Mod.Battlegrounds.Logic.Gui;
using BelroTo.Mod.Gui1;
using BelroTo.Mod.Gui1.Controls.Hud;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using static BelroTo.Mod.BelroTo;

namespace BelroTo.Mod
{
    internal class SkirmishClient
    {
        /// <summary>
        /// Client respawn window after round start; it is separate from the game mode's 15-unit AFK
        /// grace.
        /// </summary>
        private const double _roundStayTime = 60;
        /// <summary>
        /// Added to BattleEnded to produce the post-battle countdown.
        /// </summary>
        private const double _postBattleStayTime = 15;

        private SkirmishRoundStatus _status
        {
            // Reads and writes go straight to the game mode, so setting this hits the
            // Skirmish.Status setter and its no-op check.
            get { return BelroTo.Skirmish.Status; }
            set { BelroTo.Skirmish.Status = value; }
        }
        private double _roundStarted
        {
            get { return BelroTo.Skirmish.RoundStarted; }
            set { BelroTo.Skirmish.RoundStarted = value; }
        }

        private PointScoreBar _score = null;
        private bool _initialized = false;
        private XpPanel _xpPanel;
        private FlagIndicator _flagIndicator;
        
        public SkirmishClient()
        {
        }

        /// <summary>
        /// True from sending a spawn request until the player is alive or the respawn window
        /// closes; it blocks duplicate requests.
        /// </summary>
        private bool _waitingForRespawn = false;
        /// <summary>
        /// Set once a requested respawn shows the player alive, which closes the respawn window
        /// until WaitingForRound clears it.
        /// </summary>
        private bool _spawnedThisRound = false;
        private Label _centerLabel;
        public AutoSignUp AutoSignUp;

        public void Initialize()
        {
            ResetControlStates();
            BattleEvent.BattleFrameStarted(Update, true);
            CreateGui();

            // CheckPlayerInput returns early until this is set, after the GUI exists.
            _initialized = true;

            _xpPanel = new XpPanel(BelroTo.Game.NewGui);

            BattlegroundsNetworkMessages.OnXpReceived += _xpPanel.OnXpReceived;
            BattlegroundsNetworkMessages.OnCpReceived += _xpPanel.OnCpRecieved;

            BelroTo.Game.NewCapturablePointsManager.CapturablePointsEvents.PointActivatedClient += CapturablePointsEventsOnPointActivatedClient;

            // Every auto sign-up message is shown in the client message list and marks the
            // scheduled mode as auto-signed.
            AutoSignUp = new AutoSignUp(message =>
            {
                GeneralClientMessages.AddMessage(message, GuiColor.White);
                ScheduledMode.Autosigned = true;
            });
        }
        public void End()
        {
            // Null-safe, because Initialize may never have run.
            AutoSignUp?.Stop();
        }

        private void ResetControlStates()
        {
            InputHandler.InputLocked = false;
            InputHandler.MousePosLocked = false;
            PlayerControl.EnableAttacks = true;
            PlayerControl.EnableControl = true;
        }

        /// <summary>
        /// Expects the id to resolve to an ActivatableCapturablePoint with ActivatedTeam set, and
        /// tints its prop in that team's color.
        /// </summary>
        private void CapturablePointsEventsOnPointActivatedClient(int pointid, int playerid)
        {
            var point = BelroTo.Game.NewCapturablePointsManager.Get<ActivatableCapturablePoint>(pointid);
            Helper.SetColor(point.Prop.Entity, point.ActivatedTeam.Color.Value);
        }

        private void CreateGui()
        {
            // Chat only locks and unlocks input when chat is enabled in the config.
            if (!ManualConfig.MyConfig.DisableChat)
            {
                BelroTo.Game.IngameChatModular.ChatPanel.ChatOpenned += OnChatOpen;
                BelroTo.Game.IngameChatModular.ChatPanel.MessageEntered += OnMessageEntered;
                BelroTo.Game.IngameChatModular.ChatPanel.MessageCanceled += OnChatClosed;
            }

            _score = new PointScoreBar();
            _score.Anchor = AnchorStyle.Top;
            _score.TotalPoints = 1;
            _score.TotalPoints = 9;
            // Friendly always shows team 1 and enemy team 2, regardless of which team the local
            // player is on; SetTeamWinCount follows the same mapping.
            _score.FriendlyPoints = BelroTo.Skirmish.GetTeam(1).WinCount;
            _score.EnemyPoints = BelroTo.Skirmish.GetTeam(2).WinCount;
            _score.Position = My.Gamemode.NewGui.CenterHorizontal(_score, UI.Size.Y - 65f);
            _score.Visible = true;
            My.Gamemode.NewGui.Add(_score);

            _centerLabel = new Label
            {
                Text = "Center label",
                Size = new Size(550, 100),
                Anchor = AnchorStyle.None,
                ControlStyle = Appearances.WindowThinBorderWithMinShadow,
                ForeColor = global::BelroTo.Sdk.Color.White,
                Visible = false,
                Font = Appearances.SongStd.Regular(40),

            };
            // Centered horizontally, 120 above the bottom edge: on a 1920x1080 screen that gives x
            // = (1920-550)/2 = 685 and y = 1080-100-120 = 860.
            _centerLabel.Position = new Point((UI.Size.X - _centerLabel.Size.Width) / 2, UI.Size.Y - _centerLabel.Size.Height - 120);

            _flagIndicator = new FlagIndicator();
            _flagIndicator.Status = FlagIndicator.IndicatorStatus.Active;

            My.Gamemode.NewGui.Add(_centerLabel, _flagIndicator);
        }

        private bool UIHidden = false;

        private void Update(float time)
        {
            if (!UIHidden)
            {
                CheckPlayerInput();
                // Whole seconds left, truncated: with RoundEnd 400 and time 372.6 this gives 27.
                // It is 0 in any other status.
                _score.TimeLeft = BelroTo.Skirmish.Status == SkirmishRoundStatus.Started ? (int)(BelroTo.Skirmish.RoundEnd - World.Time) : 0;
            }
            else
            {
                // Once hidden, the HUD is forced invisible every frame, and input checks stop.
                _score.Visible = false;
                _flagIndicator.Visible = false;
                _centerLabel.Visible = false;
            }
        }
        public void HideUI()
        {
            UIHidden = true;
        }
        private void CheckPlayerInput()
        {
            if (!_initialized)
                return;

            // Returns below when the local player has no SkirmishPlayerData yet.
            var player = (Network.MyPlayer).Get<SkirmishPlayerData>();

            if (player == null)
                return;

            var alive = player.IsAlive();

            // && binds tighter than ||, so Preparing always allows spawning, while Started allows
            // it only within 60 of RoundStarted. With a start at 100, time 150 is ready and 170 is
            // not. Either way, the player must not have spawned this round yet.
            var isReadyToSpawn = (_status == SkirmishRoundStatus.Preparing || _status == SkirmishRoundStatus.Started
                               && (World.Time - _roundStarted < _roundStayTime))
                               && !_spawnedThisRound;

            if (_waitingForRespawn)
            {
                if (!isReadyToSpawn)
                {
                    _waitingForRespawn = false;
                }
                else if (alive)
                {
                    _waitingForRespawn = false;
                    _spawnedThisRound = true;
                }

                // Overrides the branch above: waiting continues only while still dead and inside
                // the window. isReadyToSpawn is not recomputed, so it stays stale for this frame.
                _waitingForRespawn = !alive && isReadyToSpawn;

            }

            // The first matching branch wins, so a round result outranks the respawn prompts.
            // LastWinner is compared by reference with the local team, and null means a draw.
            if (_status == SkirmishRoundStatus.WaitingForRound)
            {
                _spawnedThisRound = false;
                var lastWinner = BelroTo.Skirmish.LastWinner;
                if (lastWinner == null)
                {
                    SetCenterLabel("Draw");
                }
                else if (ReferenceEquals(lastWinner, (Network.MyPlayer).Get<PlayerData>().Team))
                {
                    SetCenterLabel("Victory");
                }
                else
                {
                    SetCenterLabel("Defeat");
                }
            }
            else if (isReadyToSpawn && !_waitingForRespawn && !alive)
            {
                SetCenterLabel("Press SPACE to respawn");
            }
            else if (_status == SkirmishRoundStatus.WaitingForNextRound)
            {
                SetCenterLabel("Waiting for players to join");
            }
            else if (isReadyToSpawn && _waitingForRespawn && !alive)
            {
                SetCenterLabel("Waiting for respawn");
            }
            else if (_status == SkirmishRoundStatus.PostBattle && !alive)
            {
                // With BattleEnded 500 and time 507.3, the countdown shows (int)(515-507.3) = 7.
                SetCenterLabel("Battle is over. New battle begins in " + (int)(BelroTo.Skirmish.BattleEnded + _postBattleStayTime - Engine.Time));
            }
            else if (!alive)
            {
                SetCenterLabel("Wait until the end of round");
            }
            else
            {
                SetCenterLabel("", false);
            }

            var flag = BelroTo.Skirmish.Flag;
            _flagIndicator.Visible = flag != null;
            if (flag != null)
            {
                // ActivatedTeam ids other than 1 or 2 leave the previous status unchanged.
                if (flag.ActivatedTeam == null)
                {
                    _flagIndicator.Status = FlagIndicator.IndicatorStatus.Active;
                }
                else if (flag.ActivatedTeam.Id == 1)
                {
                    _flagIndicator.Status = FlagIndicator.IndicatorStatus.Friendly;
                }
                else if (flag.ActivatedTeam.Id == 2)
                {
                    _flagIndicator.Status = FlagIndicator.IndicatorStatus.Enemy;
                }

                MarkersHelper.UpdateLocationIndicatorPos(_flagIndicator, flag.Prop.Position.Translation, Vector3.Zero);
            }

            // A request is sent only when the player is dead, inside the window and not already
            // waiting; setting _waitingForRespawn prevents repeats on later frames.
            if (!player.IsAlive() && isReadyToSpawn && !_waitingForRespawn && InputHandler.KeyClicked(KeyCode.Space))
            {
                SkirmishNetworkPlayerAction.Spawn.SendToServer();
                _waitingForRespawn = true;
            }
        }
        //Input
        private void OnChatClosed(Control sender)
        {
            // While the in-game menu is visible, the chat handlers leave input state alone.
            if (!((BattlegroundsMenu)BelroTo.Skirmish.IngameMenu).Visable)
            {
                InputHandler.InputLocked = false;
                PlayerControl.EnableControl = true;
            }
        }
        private void OnChatOpen(Control sender)
        {
            if (!((BattlegroundsMenu)BelroTo.Skirmish.IngameMenu).Visable)
            {
                InputHandler.InputLocked = true;
                PlayerControl.EnableControl = false;
            }
        }
        private void OnMessageEntered(ChatPanel sender, ChatPanelMessageEnteredEventArgs e)
        {
            // Submitting a message restores input exactly as closing the chat does.
            OnChatClosed(sender);
        }

        private void SetCenterLabel(string text, bool visible = true)
        {
            // Passing visible = false with empty text hides the label.
            _centerLabel.Visible = visible;
            _centerLabel.Text = text;
        }

        public void SetTeamWinCount(int teamId, int winCount)
        {
            // Calls made before CreateGui are silently ignored.
            if (null == _score)
            {
                return;
            }
            if (1 == teamId)
            {
                _score.FriendlyPoints = winCount;
            }
            else if (2 == teamId)
            {
                _score.EnemyPoints = winCount;
            }
            else
            {
                // Only ids 1 and 2 are valid; spectators or unknown ids throw.
                throw new System.Exception("Wrong team id: " + teamId);
            }
        }
    }
}
