/*
 * Defines the lobby's network messages for respawning, duel invitations, acceptances,
 * cancellations and duel-list updates, each as an action class with a name, optional typed payload
 * fields and a receive handler. Building a LobbyNetworkMessages instance creates one of each
 * action and publishes it through a static property, where other code reaches it. Most handlers
 * check which side they run on and throw when a message arrives on the wrong side. They then read
 * their payload fields and hand off to the lobby's server or client controller, or to its shared
 * duel list.
 */
using System;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    /// <summary>
    /// Derives from LobbyPartNetworkMessages; its nested actions are private and reachable only
    /// through the static properties below.
    /// </summary>
    public class LobbyNetworkMessages : LobbyPartNetworkMessages
    {
        public static AbstractNetmsgAction InitFinished { get; private set; }
        public static AbstractNetmsgAction SendRespawn { get; private set; }
        public static AbstractNetmsgAction InvitationToDuel { get; private set; }
        public static AbstractNetmsgAction DuelStarted { get; private set; }
        public static AbstractNetmsgAction AddDuel { get; private set; }
        public static AbstractNetmsgAction DuelAccepted { get; private set; }
        public static AbstractNetmsgAction DuelSuccessfullyProp { get; private set; }
        public static AbstractNetmsgAction DuelCancelled { get; private set; }
        public static AbstractNetmsgAction PlayerEnterMode { get; private set; }

        /// <summary>
        /// Each construction replaces every static action with a fresh instance, so these
        /// properties stay null until an instance has been built.
        /// </summary>
        public LobbyNetworkMessages()
        {
            InitFinished = new InitFinishedNetworkAction();
            SendRespawn = new SendRespawnNetworkAction();
            InvitationToDuel = new InivitationToDuelNetworkAction();
            DuelStarted = new DuelStartedNetworkAction();
            AddDuel = new AddDuelNetworkAction();
            DuelAccepted = new DuelAcceptedNetworkAction();
            DuelSuccessfullyProp = new DuelSuccessfullyProposedAction();
            DuelCancelled = new DuelCancelledNetworkAction();
            PlayerEnterMode = new PlayerEnteredMode();
        }

        class InitFinishedNetworkAction : AbstractNetmsgAction
        {
            public override string Name
            {
                get
                {
                    return "LobbyInitFinished";
                }
            }

            /// <summary>
            /// Runs only on the client; any other connection kind throws before the controller is
            /// touched.
            /// </summary>
            public override void OnMessageReceived(global::BelroTo.Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                    throw new Exception("Client-only method");

                BelroTo.Lobby.LobbyClientController.InitMessageReceived();
            }
        }

        class DuelSuccessfullyProposedAction : AbstractNetmsgAction
        {
            /// <summary>
            /// Payload field read by the handler; it is created in the constructor with this action
            /// as its owner, like the fields of the other actions.
            /// </summary>
            StringNetworkElement _targetName;

            public DuelSuccessfullyProposedAction()
            {
                _targetName = new StringNetworkElement(this);
            }

            public override string Name
            {
                get
                {
                    return "LobbyDuelSuccessfullyProposed";
                }
            }

            public override void OnMessageReceived(global::BelroTo.Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                    throw new Exception("Client-only method");

                GeneralClientMessages.AddMessage("You offered a duel to " + _targetName.Value, GuiColor.White);
            }
        }

        class SendRespawnNetworkAction : AbstractNetmsgAction
        {
            BoolNetworkElement _random;

            public SendRespawnNetworkAction()
                : base()
            {
                _random = new BoolNetworkElement(this);
            }

            public override string Name
            {
                get
                {
                    return "LobbySendRespawn";
                }
            }

            /// <summary>
            /// Server-side respawn request; a sender whose player data still reports alive is
            /// rejected with an exception, so only dead players are respawned.
            /// </summary>
            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Server)
                    throw new Exception("server-only me`thod");

                if (sender.Get<PlayerData>().IsAlive())
                    throw new Exception("Trying to respawn alive character ");

                // The cast throws if the sender's player data is not a LobbyPlayerData; the bool
                // field is passed through as the respawn's random flag.
                BelroTo.Lobby.LobbyServerController.RespawnPlayer((LobbyPlayerData)sender.Get<PlayerData>(), _random.Value);
            }
        }

        class InivitationToDuelNetworkAction : AbstractNetmsgAction
        {
            /// <summary>
            /// 12-bit agent id field, giving 4096 distinct values; every agent id in these messages
            /// uses the same width.
            /// </summary>
            IntNetworkElementBits _agentId;

            public InivitationToDuelNetworkAction() : base()
            {
                _agentId = new IntNetworkElementBits(this, 12);
            }

            public override string Name
            {
                get
                {
                    return "LobbyInvitationToDuel";
                }
            }

            /// <summary>
            /// One name serves both directions: on the server, the sender's agent proposes a duel
            /// to the agent with the given id; on a client, the id is handed to the client
            /// controller as the agent behind the received invite.
            /// </summary>
            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Server)
                {
                    BelroTo.Lobby.LobbyServerController.DuelProposed(sender.Agent, World.GetAgentById(_agentId.Value));
                }
                else
                {
                    BelroTo.Lobby.LobbyClientController.ReceivedDuelInvite(World.GetAgentById(_agentId.Value));
                }
            }
        }

        class DuelStartedNetworkAction : AbstractNetmsgAction
        {
            public override string Name
            {
                get
                {
                    return "LobbyDuelStarted";
                }
            }

            public override void OnMessageReceived(global::BelroTo.Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
            }
        }

        /// <summary>
        /// Adds or removes a duel in the shared duel list: the first flag picks the direction, two
        /// agent ids name the duellers, and the second flag marks a removal as a cancellation.
        /// </summary>
        class AddDuelNetworkAction : AbstractNetmsgAction
        {
            BoolNetworkElement _add;
            IntNetworkElementBits _agent1;
            IntNetworkElementBits _agent2;
            BoolNetworkElement _cancelled;

            public override string Name
            {
                get
                {
                    return "LobbyAddDuel";
                }
            }

            public AddDuelNetworkAction()
                : base()
            {
                _add = new BoolNetworkElement(this);
                _agent1 = new IntNetworkElementBits(this, 12);
                _agent2 = new IntNetworkElementBits(this, 12);
                _cancelled = new BoolNetworkElement(this);
            }

            /// <summary>
            /// Rejected only on the server, so it runs on any other connection kind.
            /// </summary>
            public override void OnMessageReceived(global::BelroTo.Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Server)
                    throw new Exception("Client-only method");

                var dueller1 = World.GetAgentById(_agent1.Value);
                var dueller2 = World.GetAgentById(_agent2.Value);
                DuelInstance duel;

                if (_add.Value == true)
                {
                    // Duplicate adds for the same pair create separate entries, and a later
                    // removal then takes the first match.
                    duel = new DuelInstance()
                    {
                        Dueller1 = dueller1,
                        Dueller2 = dueller2,
                        Status = DuelStatus.Started
                    };
                    BelroTo.Lobby.Duels.Add(duel);
                }
                else
                {
                    var index = BelroTo.Lobby.Duels.FindIndex(instance => instance.AreParticipants(dueller1, dueller2));
                    // The cancellation notice and the return to spawned status happen only for a
                    // duel not yet Ended, only when the local player is one of the two duellers,
                    // and only when the cancelled flag is set.
                    if (index != -1 && BelroTo.Lobby.Duels.ElementAt(index).Status != DuelStatus.Ended)
                    {
                        if ((Network.MyPlayer == dueller1.Player) || (Network.MyPlayer == dueller2.Player))
                        {
                            if (_cancelled.Value == true)
                            {
                                GeneralClientMessages.AddMessage("Duel Cancelled.", GuiColor.White);
                                BelroTo.Lobby.LobbyClientController.SwitchToSpawnedStatus();
                            }
                        }
                    }
                    // The entry is removed whenever it is found, whatever its status or the
                    // cancelled flag; an unknown pair is ignored.
                    if(index != -1)
                        BelroTo.Lobby.Duels.RemoveAt(index);
                }
            }
        }

        class DuelAcceptedNetworkAction : AbstractNetmsgAction
        {
            IntNetworkElementBits _agentId;

            public DuelAcceptedNetworkAction()
                : base()
            {
                _agentId = new IntNetworkElementBits(this, 12);
            }

            public override string Name
            {
                get
                {
                    return "LobbyDuelAccepted";
                }
            }

            /// <summary>
            /// Client-side: resolves the id to an agent and hands it to the client controller's
            /// acceptance handler.
            /// </summary>
            public override void OnMessageReceived(global::BelroTo.Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Server)
                    throw new Exception("Client-only method");

                var agent = World.GetAgentById(_agentId.Value);
                BelroTo.Lobby.LobbyClientController.DuelAccepted(agent);
            }
        }

        class DuelCancelledNetworkAction : AbstractNetmsgAction
        {
            public override string Name
            {
                get
                {
                    return "LobbyDuelCancelled";
                }
            }

            /// <summary>
            /// No payload; the sending player alone is passed to the server controller to cancel
            /// active duels.
            /// </summary>
            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Server)
                    throw new Exception("Server-only method");

                BelroTo.Lobby.LobbyServerController.CancelActiveDuels(sender);
            }
        }

        class PlayerEnteredMode : AbstractNetmsgAction
        {
            public override string Name
            {
                get
                {
                    return "PlayerEnteredMode";
                }
            }

            /// <summary>
            /// Server-only with no payload; the sender's agent is passed on to be teleported and
            /// killed.
            /// </summary>
            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Server)
                    throw new Exception("Server-only method");

                BelroTo.Lobby.LobbyServerController.TeleportAndKill(sender.Agent);
            }
        }
    }
}
