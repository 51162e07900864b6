/*
 * Defines the duel network messages. Each nested action has a wire name, payload elements created
 * in its constructor, and a handler that passes the decoded values to the server or client duel
 * controller, depending on which side received the message. The constructor fills the static
 * properties, so they stay null until an instance is created. Most handlers accept only one side
 * and throw on the other. AddDuel keeps the shared Duels list in step on clients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using BelroTo.Common;
using BelroTo.Mod;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

// ReSharper disable once CheckNamespace
namespace BelroTo
{
    // ReSharper disable once UnusedMember.Global
    
    internal class DuelNetworkMessages
    {
        /// <summary>
        /// These are expression-bodied, so each access reads the controller afresh from the mod's
        /// Duel object instead of holding a cached reference.
        /// </summary>
        private static DuelServerController DuelServerController => global::BelroTo.Mod.BelroTo.Duel.DuelServerController;
        private static DuelClientController DuelClientController => global::BelroTo.Mod.BelroTo.Duel.DuelClientController;
        /// <summary>
        /// Set only by the constructor below; creating another DuelNetworkMessages replaces every
        /// property with new action objects.
        /// </summary>
        public static AbstractNetmsgAction InitFinished { get; private set; }
        public static AbstractNetmsgAction SendRespawn { get; private set; }

        public static AbstractNetmsgAction InvitationToDuel { get; private set; }

        public static AbstractNetmsgAction DuelStarted { get; private set; }
        public static AbstractNetmsgAction AddDuel { get; private set; }
        public static AbstractNetmsgAction DuelAccepted { get; private set; }
        public static AbstractNetmsgAction DuelSuccessfullyProp { get; private set; }
        public static AbstractNetmsgAction DuelCancelled { get; private set; }

        public DuelNetworkMessages()
        {
            InitFinished = new InitFinishedNetworkAction();
            SendRespawn = new SendRespawnNetworkAction();
            InvitationToDuel = new InivitationToDuelNetworkAction();
            DuelStarted = new DuelStartedNetworkAction();
            AddDuel = new AddDuelNetworkAction();
            DuelAccepted = new DuelAcceptedNetworkAction();
            DuelSuccessfullyProp = new DuelSuccessfullyProposedAction();
            DuelCancelled = new DuelCancelledNetworkAction();
        }

        /// <summary>
        /// Has no payload; receiving it on the client tells the client controller that
        /// initialization is finished.
        /// </summary>
        private class InitFinishedNetworkAction : AbstractNetmsgAction
        {
            #region Overrides of AbstractNetmsgAction

            public override string Name => "InitFinished";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // Receiving this on the server is treated as an error and throws.
                if (connection != NetmsgConnection.Client)
                    throw new Exception("Client-only method");
                DuelClientController.InitMessageReceived();
            }

            #endregion
        }

        /// <summary>
        /// Sent to the proposing client to confirm its offer; the one string element carries the
        /// target's name for the chat line.
        /// </summary>
        private class DuelSuccessfullyProposedAction : AbstractNetmsgAction
        {
            private StringNetworkElement _targetName;

            public DuelSuccessfullyProposedAction()
            {
                // Passing this attaches the element to the action, so its Value holds the received
                // string by the time OnMessageReceived reads it.
                _targetName = new StringNetworkElement(this);
            }

            public override string Name => "DuelSuccessfullyProposed";

            #region Overrides of AbstractNetmsgAction

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                    throw new Exception("Client-only method");
                GeneralClientMessages.AddMessage($"You offered a duel to {_targetName.Value}", GuiColor.White);
            }

            #endregion
        }

        /// <summary>
        /// Respawn request handled by the server; the bool element chooses between a random spawn
        /// location and the default one.
        /// </summary>
        private class SendRespawnNetworkAction : AbstractNetmsgAction
        {
            private BoolNetworkElement _randomLocation;

            public SendRespawnNetworkAction()
            {
                _randomLocation = new BoolNetworkElement(this);
            }

            #region Overrides of AbstractNetmsgAction

            public override string Name => "SendRespawn";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Server)
                    throw new Exception("server-only me`thod");
                // The cast at the respawn call assumes the sender's PlayerData is a
                // DuelPlayerData; any other subtype throws InvalidCastException.
                var playerData = sender.Get<PlayerData>();
                // A living player is ignored, so a repeated or late request cannot respawn someone
                // who is still alive.
                if (playerData.IsAlive())
                    return;

                DuelServerController.RespawnPlayer((DuelPlayerData) playerData, _randomLocation.Value);
            }

            #endregion
        }

        /// <summary>
        /// Used in both directions: on the server the sender proposes a duel to the agent with the
        /// given id; on the client the id names the agent passed to ReceivedDuelInvite.
        /// </summary>
        private class InivitationToDuelNetworkAction : AbstractNetmsgAction
        {
            #region Overrides of AbstractNetmsgAction

            private IntNetworkElementBits _agentId;

            public InivitationToDuelNetworkAction()
            {
                // The agent id is packed into 12 bits, the same width used by AddDuel and
                // DuelAccepted, so agent ids must fit that width.
                _agentId = new IntNetworkElementBits(this, 12);
            }

            public override string Name => "InvitationToDuel";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Server)
                    DuelServerController.DuelProposed(sender.Agent, World.GetAgentById(_agentId.Value));
                else
                    DuelClientController.ReceivedDuelInvite(World.GetAgentById(_agentId.Value));
            }

            #endregion
        }

        /// <summary>
        /// Carries no payload, and its handler is empty, so receiving it has no effect.
        /// </summary>
        private class DuelStartedNetworkAction : AbstractNetmsgAction
        {
            #region Overrides of AbstractNetmsgAction

            public override string Name => "DuelStarted";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
            }

            #endregion
        }

        /// <summary>
        /// Client-side sync of Duel.Duels: when _add is true a Started DuelInstance for the two
        /// agents is appended; when false the first matching duel is removed.
        /// </summary>
        private class AddDuelNetworkAction : AbstractNetmsgAction
        {
            #region Overrides of AbstractNetmsgAction

            public override string Name => "AddDuel";

            public AddDuelNetworkAction()
            {
                // _cancelled is only consulted on removal, where it decides whether the local
                // player is told the duel was cancelled.
                _add = new BoolNetworkElement(this);
                _agent1 = new IntNetworkElementBits(this,12);
                _agent2 = new IntNetworkElementBits(this,12);
                _cancelled = new BoolNetworkElement(this);
            }

            private BoolNetworkElement _add;
            private IntNetworkElementBits _agent1;
            private IntNetworkElementBits _agent2;
            private BoolNetworkElement _cancelled;
            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                    throw new Exception("Client-only method");
                var dueller1 = World.GetAgentById(_agent1.Value);
                var dueller2 = World.GetAgentById(_agent2.Value);
                // There is no duplicate check, so adding the same pair twice leaves two entries,
                // and a removal drops only one of them.
                if (_add.Value)
                {
                    var instance = new DuelInstance(){Dueller1 = dueller1,Dueller2 = dueller2,Status=DuelStatus.Started};
                    Mod.BelroTo.Duel.Duels.Add(instance);
                }
                else
                {
                    // FindIndex gives the first duel for which AreParticipants is true for these
                    // two agents, or -1 if there is none.
                    int index = Mod.BelroTo.Duel.Duels.FindIndex(instance => instance.AreParticipants(dueller1, dueller2));
                    if (index != -1)
                    {
                        // The notice needs all three conditions: the duel is not Finished, the
                        // local player is one of the two duellers, and _cancelled is set. If any
                        // one fails, for example _cancelled is false, the entry is still removed
                        // but no message is shown and the status does not change.
                        if (Mod.BelroTo.Duel.Duels.ElementAt(index)
                            .Status !=
                            DuelStatus.Finished)
                        {
                            if (Network.MyPlayer == dueller1.Player || (Network.MyPlayer == dueller2.Player))
                                if (_cancelled.Value)
                                {
                                    GeneralClientMessages.AddMessage("Duel Cancelled.", GuiColor.White);
                                    // Puts the local client back into the ordinary spawned state
                                    // once its duel is cancelled.
                                    DuelClientController.Status = DuelClientStatus.Spawned;
                                }
                        }
                    }
                    // Removal happens whatever the duel's status, so finished duels are dropped
                    // from the list as well.
                    if(index!=-1)
                        Mod.BelroTo.Duel.Duels.RemoveAt(index);
                }

            }
            #endregion
        }

        /// <summary>
        /// Tells the client that its duel was accepted; the id identifies the opponent agent passed
        /// to the client controller.
        /// </summary>
        private class DuelAcceptedNetworkAction : AbstractNetmsgAction
        {
            public override string Name => "DuelAccepted";

            #region Overrides of AbstractNetmsgAction

            private IntNetworkElementBits _agentId;

            public DuelAcceptedNetworkAction()
            {
                _agentId = new IntNetworkElementBits(this, 12);
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                    throw new Exception("Client-only method");
                Agent enemy = World.GetAgentById(_agentId.Value);
                DuelClientController.DuelAccepted(enemy);

            }

            #endregion
        }

        /// <summary>
        /// Has no payload; the server cancels the duels of whichever player sent it.
        /// </summary>
        private class DuelCancelledNetworkAction : AbstractNetmsgAction
        {	
            #region Overrides of AbstractNetmsgAction

            public override string Name => "DuelCancelled";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if(connection!=NetmsgConnection.Server)
                    throw new Exception("Server-only method");
                DuelServerController.CancelActiveDuels(sender);
            }

            #endregion
        }

        /// <summary>
        /// Serializes a list of ServerTypePlayerStats: a 4-bit count and one shared data-centre id,
        /// then for each entry the server type, assigned and max players, the reached-minimum flag
        /// and the two needed-player counts.
        /// </summary>
        private class ServerTypePlayerStatsNetworkElement : AbstractNetworkElement<List<ServerTypePlayerStats>>
        {
            public ServerTypePlayerStatsNetworkElement(AbstractNetmsgAction action) : base(action)
            {
            }

            #region Overrides of AbstractNetworkElement

            public override void MessageGet(Message message, Player sender)
            {
                // Each read starts a new list instead of appending to the previous Value.
                Value=new List<ServerTypePlayerStats>();
                int count = message.TakeInt(4);
                // The data-centre id travels once and is copied into every entry, so all entries
                // come back with the same id.
                int dataCentreId = message.TakeInt(32, -1);
                // A count of 0 yields an empty list; the id is still read, because MessagePut
                // always writes it.
                for (int i = 0; i < count; i++)
                {
                    var stats = new ServerTypePlayerStats();
                    stats.DataCentreID = dataCentreId;
                    stats.ServerType = (ServerType) message.TakeInt(4);
                    stats.AssignedPlayers = message.TakeInt(12);
                    stats.MaxPlayers = message.TakeInt(12);
                    stats.ServerReachedMin = message.TakeBool();
                    stats.MorePlayersNeededInQueue = message.TakeInt(8);
                    stats.MorePlayersNeededToJoin = message.TakeInt(8);
                    Value.Add(stats);
                }
            }

            public override void MessagePut(Message message, List<ServerTypePlayerStats> value)
            {
                message.PutInt(value.Count, 4);
                // Only the first entry's DataCentreID is written, and -1 is written for an empty
                // list. Entries with other ids are read back with the first entry's id.
                message.PutInt(value.Count > 0 ? value[0].DataCentreID : -1, 32, -1);
                foreach (var stats in value)
                {
                    // These fields must be written in exactly the order and bit widths that
                    // MessageGet reads, or every later field is misaligned.
                    message.PutInt((int) stats.ServerType, 4);
                    message.PutInt(stats.AssignedPlayers, 12);
                    message.PutInt(stats.MaxPlayers, 12);
                    message.PutBool(stats.ServerReachedMin);
                    message.PutInt(stats.MorePlayersNeededInQueue, 8);
                    message.PutInt(stats.MorePlayersNeededToJoin, 8);
                }
            }

            #endregion
        }
    }
}
