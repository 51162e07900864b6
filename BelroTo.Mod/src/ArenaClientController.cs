    /*
     * Drives the local player's arena screen as a four-state machine that runs every battle frame.
     * The player stays NotInitialized until the server's init message arrives, is Dead while
     * choosing or waiting to respawn, WaitingForRespawn after a respawn request, and Spawned while
     * the agent is alive. In the dead state two labels show countdowns and prompts, and key
     * presses send join, respawn or leave messages to the server. An AFK report is sent when the
     * timeout passes. Chat events lock and unlock player input, and on init the spectator spawn
     * points are set up to face the center of the arena chests.
     */
    using System;
    using System.Linq;
    using BelroTo.Common;
    using BelroTo.Sdk;
    using BelroTo.Sdk.Gui;
    using BelroTo.Sdk.Internals;
    using BelroTo.Sdk.Internals.Network;
    using Appearances = BelroTo.Mod.Gui1.Appearances;
    using Network = BelroTo.Sdk.Internals.Network.Network;
    using Vector3 = BelroTo.Sdk.Internals.Vector3;
namespace BelroTo.Mod
{
    #region General
    /// <summary>
    ///     Client-side controller of the arena.
    /// </summary>
    public class ArenaClientController : LobbyMinigameClientController
    {
        /// <summary>
        ///     The name given to the props which are used for the positions for the spectators to spawn in The Arena.
        /// </summary>
        private const string ARENA_SPECTATOR_SPAWN_POINTS_NAMES = "arena_mode_spawn_point_spectators";

        /// <summary>
        /// Props with this name are the ones GetChestCenter averages.
        /// </summary>
        private const string ARENA_CHEST_NAMES = "duel_arena_chest_spawn";

        private enum ArenaClientStatus
        {
            NotInitialized,
            Dead,
            Spawned,
            WaitingForRespawn
        }

        private const float AFK_TIME = 20;

        /// <summary>
        ///     The amount of people currently in the arena.
        /// </summary>
        public int CurrentArenaPopulation;
        /// <summary>
        ///     The time when the respawn timer ends on the client side.
        /// </summary>
        public double ArenaRespawnTime;
        /// <summary>
        ///     The time when the client will get set to Afk.
        /// </summary>
        public double ArenaAFKTime;
        /// <summary>
        /// Read by Update every frame; changed by the switch and set methods and by the per-state
        /// update methods.
        /// </summary>
        private ArenaClientStatus _status;
        private Label _centerLabel;
        private Label _bottomLabel;

        private Battlegrounds.Logic.Gui.XpPanel _xpPanel;

        /// <summary>
        /// Chat handlers are hooked only when chat is enabled in the config. Both labels are
        /// centered horizontally: on a 1920 by 1080 UI the center label sits at (560, 780) and the
        /// bottom label at (710, 720), so the bottom label is drawn above the center one. The
        /// constructor ends in NotInitialized, so nothing reacts until InitMessageReceived.
        /// </summary>
        public ArenaClientController()
        {
            if(!ManualConfig.MyConfig.DisableChat)
            {
                BelroTo.Game.IngameChatModular.ChatPanel.ChatOpenned += OnChatOpen;
                BelroTo.Game.IngameChatModular.ChatPanel.MessageEntered += OnMessageEntered;
                BelroTo.Game.IngameChatModular.ChatPanel.MessageCanceled += OnChatClosed;
            }

            _xpPanel = new Battlegrounds.Logic.Gui.XpPanel( BelroTo.Game.NewGui );
            BattlegroundsNetworkMessages.OnXpReceived += _xpPanel.OnXpReceived;
            BattlegroundsNetworkMessages.OnCpReceived += _xpPanel.OnCpRecieved;

            // Registers Update to run on each battle frame.
            BattleEvent.BattleFrameStarted( Update, true );

            _centerLabel = new Label()
            {
                Text = "Center label",
                Size = new Size( 800, 100 ),
                Anchor = AnchorStyle.None,
                ControlStyle = Appearances.WindowThinBorderWithMinShadow,
                ForeColor = Color.White,
                Visible = false,
                Font = Appearances.SongStd.Regular( 40 )
            };
            _bottomLabel = new Label()
            {
                Text = "Press E to automatically spawn after dying.",
                Size = new Size( 500, 70 ),
                Anchor = AnchorStyle.None,
                ControlStyle = Appearances.WindowThinBorderWithMinShadow,
                ForeColor = Color.White,
                Visible = false,
                Font = Appearances.SongStd.Regular( 25 )
            };
            _centerLabel.Position = new Point( (UI.Size.X - _centerLabel.Size.Width) / 2, UI.Size.Y - _centerLabel.Size.Height - 200 );
            _bottomLabel.Position = new Point( (UI.Size.X - _bottomLabel.Size.Width) / 2, UI.Size.Y - _bottomLabel.Size.Height - 290 );
            BelroTo.Game.NewGui.Add( _centerLabel, _bottomLabel );
            SwitchToNotInitStatus();
        }

        private void SwitchToNotInitStatus()
        {
            // In this state Update does nothing, so this wait message stays until
            // InitMessageReceived.
            _centerLabel.Text = "Wait for server to obtain data";
            _centerLabel.Visible = true;
            _bottomLabel.Visible = false;
            _status = ArenaClientStatus.NotInitialized;
        }

        /// <summary>
        ///     Call this to set the player status to dead.
        /// </summary>
        public void SwitchToDeadStatus()
        {
            // The first death leaves ArenaRespawnTime as it was, so respawning is offered at once,
            // and it marks DiedOnceInArena. Later deaths wait 10 seconds: dying at time 100 allows
            // a respawn at 110 and sets the AFK time to 130.
            var playerData = Network.MyPlayer.Get<ArenaPlayerData>();
            if(playerData.DiedOnceInArena)
            {
                ArenaRespawnTime = World.Time + 10;
                ArenaAFKTime = ArenaRespawnTime + 20;
            }
            else
            {
                ArenaAFKTime = World.Time + 20;
                playerData.DiedOnceInArena = true;
            }
            _status = ArenaClientStatus.Dead;
        }

        /// <summary>
        ///     Call this to set the player status to waiting for respawn.
        /// </summary>
        public void SetWaitingForRespawn()
        {
            // UpdateWaitingForRespawn moves on to Spawned once the player's agent is alive.
            _status = ArenaClientStatus.WaitingForRespawn;
        }

        /// <summary>
        ///     Get's called when the 'from server' init message has been received.
        /// </summary>
        public void InitMessageReceived()
        {
            // Enters the dead flow so the next frame shows the respawn or join prompts.
            SwitchToDeadStatus();

            foreach(var spectatorProp in World.Props.Where( prop => prop.Name() == ARENA_SPECTATOR_SPAWN_POINTS_NAMES ).ToList())
            {
                // Each spectator spawn is raised 6 units on Z and turned to face the average chest
                // position; the chest center is computed again for every prop.
                SpectatorsSpawns.Add( spectatorProp.Position.TranslateZ( 6 ).LookAt( GetChestCenter() ) );
            }
        }

        /// <summary>
        /// Averages the positions of all props named as arena chests: chests at x = 0 and x = 10
        /// give a center at x = 5.
        /// </summary>
        public Vector3 GetChestCenter()
        {
            var chests = World.Props.Where( prop => prop.Name() == ARENA_CHEST_NAMES ).ToList();
            var chestCenter = Vector3.Zero;

            foreach(var chest in chests)
            {
                chestCenter += chest.Position.Translation;
            }

            return chestCenter / chests.Count;
        }

        private void Update( float time )
        {
            // NotInitialized does nothing here, and any value outside the four states throws.
            switch(_status)
            {
                case ArenaClientStatus.Dead:
                    UpdateDead();
                    break;
                case ArenaClientStatus.Spawned:
                    UpdateSpawned();
                    break;
                case ArenaClientStatus.WaitingForRespawn:
                {
                    UpdateWaitingForRespawn();
                    break;
                }
                case ArenaClientStatus.NotInitialized:
                {
                    break;
                }
                default:
                    throw new Exception( $"Wrong client state: {_status}" );
            }
        }

        private void UpdateDead()
        {
            ArenaPlayerData playerData = (ArenaPlayerData)Network.MyPlayer.Get<PlayerData>();
            // Spawned is entered only when the agent exists, has an id other than -1 and is alive.
            if(playerData.Agent != null && playerData.Agent.Id != -1 && playerData.Agent.IsAlive)
            {
                _status = ArenaClientStatus.Spawned;
                return;
            }

            // Spectators see a join prompt with a cap of 50 and get the spectator camera. Interact
            // only asks the server to join, so the status stays Dead until an agent appears.
            if(playerData.Team.Id == (int)ArenaGamemode.TeamType.spectators)
            {
                _centerLabel.Visible = true;
                _bottomLabel.Visible = false;
                if(CurrentArenaPopulation < 50)
                {
                    _centerLabel.Text = $"Press {Helper.GetMappingName( MappedInputKey.Interact )} to join The Arena! ({CurrentArenaPopulation}/50) Playing";
                }
                else
                {
                    _centerLabel.Text = $"The Arena is currently full.";
                }

                UpdateSpecCam();

                if(MappedInputHandler.KeyClicked( MappedInputKey.Interact ))
                {
                    ArenaNetworkMessages.PlayerRequestJoinArena.SendToServer();
                }
            }
            else
            {
                // After the countdown, Space hides both labels and sends the respawn request.
                if(World.Time > ArenaRespawnTime)
                {
                    _centerLabel.Text = "Press SPACE to spawn. Press E to Spectate.";
                    _centerLabel.Visible = true;
                    _bottomLabel.Visible = false;
                    if(InputHandler.KeyClicked( KeyCode.Space ))
                    {
                        _centerLabel.Visible = false;
                        _bottomLabel.Visible = false;
                        _status = ArenaClientStatus.WaitingForRespawn;
                        ArenaNetworkMessages.ArenaRespawn.SendToServer();
                    }
                    // After the AFK time, the player is reported to the server with true, where
                    // pressing E sends false. Both timers then restart, so the report repeats
                    // every 20 seconds while the player stays idle on this team.
                    if(World.Time > ArenaAFKTime)
                    {
                        ArenaRespawnTime = World.Time;
                        ArenaAFKTime = ArenaRespawnTime + AFK_TIME;
                        ArenaNetworkMessages.PlayerLeftArena.SendToServer( playerData.Player.Id, true );
                    }
                }
                else
                {
                    // The remaining seconds are clamped to 0 through 100 and rounded up, so 3.2
                    // seconds left shows "4 seconds until you can respawn."
                    _centerLabel.Text = $"{Math.Ceiling( Mathf.Clamp( (float)ArenaRespawnTime - (float)World.Time, 0, 100 ) ).ToString()} seconds until you can respawn.";
                    _bottomLabel.Text = "Press E to Spectate.";
                    _centerLabel.Visible = true;
                    _bottomLabel.Visible = true;
                }
                // Set case for when player wants to click the spec button while they are dead
                if(InputHandler.KeyClicked( KeyCode.E ))
                {
                    // This works both during and after the countdown, because it sits outside both
                    // branches.
                    ArenaNetworkMessages.PlayerLeftArena.SendToServer( playerData.Player.Id, false );
                }
            }
        }

        private void UpdateSpawned()
        {
            var agent = Network.MyPlayer.Agent;
            // A missing or dead agent sends the player back to the dead flow, which sets new
            // respawn and AFK times.
            if(agent == null || agent.IsDead)
            {
                SwitchToDeadStatus();
                return;
            }

            // A living agent on the spectators team still gets the join prompt; pressing it also
            // restarts the AFK countdown.
            if(((ArenaPlayerData)agent.GetPlayerData<PlayerData>()).Team.Id == (int)ArenaGamemode.TeamType.spectators)
            {
                _centerLabel.Visible = true;
                _centerLabel.Text = $"Press {Helper.GetMappingName( MappedInputKey.Interact )} to join The Arena.";
                if(MappedInputHandler.KeyClicked( MappedInputKey.Interact ))
                {
                    ArenaNetworkMessages.PlayerRequestJoinArena.SendToServer();
                    // Reset the afk timer so that players are not set to afk if they want to watch the match from the start, or if they do not respond right away to their spawn request.
                    ArenaAFKTime = World.Time + AFK_TIME;
                }
            }
            else
            {
                _centerLabel.Visible = false;
            }
            _bottomLabel.Visible = false;
        }

        private void UpdateWaitingForRespawn()
        {
            if(Network.MyPlayer.Agent != null && Network.MyPlayer.Agent.IsAlive)
            {
                _status = ArenaClientStatus.Spawned;
                // The camera look direction is unlocked only here, at the moment the agent comes
                // alive.
                Camera.LookDirectionLocked = false;
            }
        }

        // Had to overhaul this to ensure the mouse is never locked when it isn't supposed to.
        private void ResetControlStates()
        {
            InputHandler.InputLocked = false;
            InputHandler.MousePosLocked = false;
            PlayerControl.EnableAttacks = true;
            PlayerControl.EnableControl = true;
        }

        private void OnChatClosed( Control sender )
        {
            // When the in-game menu is visible, opening or closing chat leaves the input state as
            // it is.
            if(!((BattlegroundsMenu)BelroTo.Game.IngameMenu).Visable)
            {
                InputHandler.InputLocked = false;
                PlayerControl.EnableControl = true;
            }
        }

        private void OnChatOpen( Control sender )
        {
            if(!((BattlegroundsMenu)BelroTo.Game.IngameMenu).Visable)
            {
                InputHandler.InputLocked = true;
                PlayerControl.EnableControl = false;
            }
        }

        private void OnMessageEntered( Gui1.Controls.Hud.ChatPanel sender, Gui1.Controls.Hud.ChatPanelMessageEnteredEventArgs e )
        {
            // Submitting a message restores input in the same way as cancelling chat.
            OnChatClosed( sender );
        }

    }
    #endregion General
}
