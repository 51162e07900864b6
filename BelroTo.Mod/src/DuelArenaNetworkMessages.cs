/*
 * Declares the arena's network actions: a client asks to join, and the server admits or refuses
 * the player and announces joins, leaves and the arena head count to clients. Each action is a
 * nested class under a fixed name, and its handler branches on whether the message arrived over
 * the local connection or a remote one. The constructor creates one instance of each action and
 * stores it in a static property, so those properties stay null until this class has been
 * instantiated. The arguments of the send calls line up with the payload fields each action
 * declares.
 */
using BelroTo.Common;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;

namespace BelroTo.Mod
{
    public class DuelArenaNetworkMessages
    {
        #region Network Actions and Messages        
        public static AbstractNetmsgAction PlayerJoinedArena { get; private set; }
        public static AbstractNetmsgAction PlayerRequestJoinArena { get; private set; }
        public static AbstractNetmsgAction PlayerLeftArena { get; private set; }
        public static AbstractNetmsgAction ArenaRequestJoinFailed { get; private set; }
        public static AbstractNetmsgAction ArenaPopulation { get; private set; }
        #endregion

        /// <summary>
        /// Colour used for every arena chat notice shown by these handlers.
        /// </summary>
        public static GuiColor ARENA_COLOR = GuiColor.LightBlue;

        /// <summary>
        /// Calling this again replaces every static action with a new instance.
        /// </summary>
        public DuelArenaNetworkMessages()
        {
            PlayerJoinedArena = new PlayerJoinedArenaNetworkAction();
            PlayerRequestJoinArena = new PlayerRequestJoinArenaNetworkMessage();
            PlayerLeftArena = new PlayerLeftArenaNetworkAction();
            ArenaRequestJoinFailed = new PlayerJoinRequestFailed();
            ArenaPopulation = new SetArenaPopulation();
        }


        private class PlayerRequestJoinArenaNetworkMessage : AbstractNetmsgAction
        {
            public override string Name => "PlayerRequestJoinDuelArena";

            /// <summary>
            /// Messages from the local connection are ignored, so only client requests take effect,
            /// and so is a request from a player already in the arena.
            /// </summary>
            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Local && !BelroTo.Duel.DuelArenaServerController.PlayersInMode.Contains(sender))
                {
                    if (BelroTo.Duel.DuelArenaServerController.SpaceForNewPlayer())
                    {
                        // The current position becomes the duel death position and DiedOnce is set
                        // before TeleportAndKill runs. Only after that is the sender added to the
                        // arena list, which also broadcasts the join.
                        sender.Get<DuelPlayerData>().LastDuelDeathPosition = sender.Agent.Position;
                        sender.Get<DuelPlayerData>().DiedOnce = true;
                        BelroTo.Duel.DuelServerController.TeleportAndKill(sender.Agent);                       
                        BelroTo.Duel.DuelArenaServerController.AddPlayer(sender);
                    }
                    else
                    {
                        // Only the requester is told the arena is full; no server state changes.
                        ArenaRequestJoinFailed.SendToClient(sender);
                    }
                }
            }
        }

        private class PlayerJoinedArenaNetworkAction : AbstractNetmsgAction
        {
            public override string Name => "PlayerJoinedDuelArena";


            /// <summary>
            /// Id of the player who joined, packed into 12 bits, so ids must fit that width.
            /// </summary>
            private IntNetworkElementBits _playerId;

            public PlayerJoinedArenaNetworkAction()
            {
                _playerId = new IntNetworkElementBits(this, 12);
            }

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                // A copy of this action that arrives over a non-local connection throws rather
                // than being applied.
                if (connection != NetmsgConnection.Local)
                {
                    throw new Exception("Client-only method");
                }

                ((DuelPlayerData)Network.GetPlayerById(_playerId.Value).Get<PlayerData>()).OnMiniGameSwitched(DuelPlayerData.MiniGameType.Arena);
                // By this point every receiver has switched the named player to the arena mini
                // game. Only the joining player's own client also shows the welcome.
                if (_playerId.Value == Network.MyPlayer.Id)
                {
                    GeneralClientMessages.AddMessage("Welcome to The Arena.", ARENA_COLOR);
                }
            }
        }

        private class PlayerLeftArenaNetworkAction : AbstractNetmsgAction
        {
            public override string Name => "PlayerLeftDuelArena";

            private IntNetworkElementBits _playerId;
            private BoolNetworkElement _kicked;

            public PlayerLeftArenaNetworkAction()
            {
                _playerId = new IntNetworkElementBits(this, 12);
                _kicked = new BoolNetworkElement(this);
            }

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                // A non-local message is a client leaving. The server removes the sender itself,
                // not the id in the payload, and passes the kicked flag along.
                if (connection != NetmsgConnection.Local)
                {
                    BelroTo.Duel.DuelArenaServerController.RemovePlayer(sender, _kicked.Value);
                }
                else
                {
                    ((DuelPlayerData)Network.GetPlayerById(_playerId.Value).Get<PlayerData>()).OnMiniGameSwitched(DuelPlayerData.MiniGameType.Duel);
                    // Other clients only switch the named player back to duel. The player who left
                    // also waits to respawn and, if kicked, sees the AFK notice.
                    if (_playerId.Value == Network.MyPlayer.Id)
                    {
                        BelroTo.Duel.DuelClientController.Status = DuelClientStatus.WaitingForRespawn;
                        if (_kicked.Value) GeneralClientMessages.AddMessage("You were kicked from The Arena for being AFK.", ARENA_COLOR);
                    }

                }
            }
        }

        private class PlayerJoinRequestFailed : AbstractNetmsgAction
        {
            public override string Name => "JoinRequestFailedDuelArena";

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                // Handled only on the local connection, where its sole effect is a chat notice;
                // any other connection throws.
                if (connection != NetmsgConnection.Local)
                {
                    throw new Exception("Client-only method");
                }

                GeneralClientMessages.AddMessage("The Arena is currently full.", ARENA_COLOR);

            }
        }

        private class SetArenaPopulation : AbstractNetmsgAction
        {
            public override string Name => "SetDuelArenaPopulation";


            private IntNetworkElementBits _population;

            public SetArenaPopulation()
            {
                // Carries arena players plus desired bots as computed on the server, also limited
                // to 12 bits.
                _population = new IntNetworkElementBits(this, 12);
            }

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Local)
                {
                    throw new Exception("Client-only method");
                }

                // The value is only stored for the client controller to read.
                BelroTo.Duel.DuelClientController.CurrentArenaPopulation = _population.Value;
            }
        }
    }
}
