/*
 * Network messages that keep client-side copies of interactable objects in step with the server,
 * plus one message that carries an interaction from a client to the server. Constructing an
 * instance fills the static properties, so they stay null until then; the server manager does this
 * in its constructor. Four messages go from server to client: a full sync that creates a client
 * object, and partial updates of its interaction text, cooldown or owning team, each located by
 * Id. Cooldowns travel as whole seconds remaining, and each client turns them into a deadline on
 * its own clock. Client-bound handlers throw when they are received on the wrong connection.
 */
using BelroTo;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Linq;

namespace BelroTo.Mod
{
    /// <summary>
    /// Server-client communication for interactable objects
    /// </summary>
    public class InteractableObjectNetworkMessages
    {

        public static AbstractNetmsgAction SyncObjectClient
        {
            get;
            private set;
        }

        public static AbstractNetmsgAction UpdateObjectClient
        {
            get;
            private set;
        }

        public static AbstractNetmsgAction SetObjectCooldownClient
        {
            get;
            private set;
        }

        public static AbstractNetmsgAction SetObjectOwningTeamClient
        {
            get;
            private set;
        }

        public static AbstractNetmsgAction InteractOnServer
        {
            get;
            private set;
        }

        public static AbstractNetmsgAction InteractionMessageClient
        {
            get;
            private set;
        }

        public InteractableObjectNetworkMessages()
        {
            // Each assignment replaces whatever an earlier instance set, so the properties expose
            // the handlers of the most recently constructed instance.
            SyncObjectClient = new SyncInteractableObjectWithClient();
            UpdateObjectClient = new UpdateInteractableObjectClient();
            SetObjectCooldownClient = new SetInteractableObjectCooldown();
            SetObjectOwningTeamClient = new SetInteractableObjectOwningTeam();
            InteractOnServer = new SendInteractionToServer();
            InteractionMessageClient = new SendInteractionToClient();
        }

        /// <summary>
        /// Full description of one object. The server sends it when the object is created, and
        /// again to each player who initializes later.
        /// </summary>
        private class SyncInteractableObjectWithClient : AbstractNetmsgAction
        {

            private readonly IntNetworkElementBits _id;
            private readonly IntNetworkElementBits _propId;
            private readonly StringNetworkElement _iMessage;
            private readonly StringNetworkElement _cdMessage;
            private readonly IntNetworkElementBits _cooldown;
            private readonly StringNetworkElement _cdPath;
            private readonly StringNetworkElement _nocdPath;
            private readonly IntNetworkElementBits _team;

            public SyncInteractableObjectWithClient()
            {
                // The elements are created in the same order as the arguments that callers pass to
                // SendToClient and SendToInitializedClientsExcludeServer: id, prop id, interaction
                // text, cooldown text, cooldown, the two blueprint paths, then team.
                _id = new IntNetworkElementBits(this, 32);
                _propId = new IntNetworkElementBits(this, 32);
                _iMessage = new StringNetworkElement(this);
                _cdMessage = new StringNetworkElement(this);
                _cooldown = new IntNetworkElementBits(this, 32);
                _cdPath = new StringNetworkElement(this);
                _nocdPath = new StringNetworkElement(this);
                _team = new IntNetworkElementBits(this, 32);
            }

            public override string Name => "SyncInteractableObjectWithClient"; //"SyncInteractableObjectWithClient"

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if(connection != NetmsgConnection.Client)
                {
                    throw new SystemException("Must be client");
                }

                InteractableObjectClient ioClient = new InteractableObjectClient();

                // Links the client object to its prop using the prop id the server sent.
                ioClient.Prop = World.GetPropById(_propId.Value);

                ioClient.Id = _id.Value;
                ioClient.InteractMessage = _iMessage.Value;
                ioClient.CooldownMessage = _cdMessage.Value;
                // The cooldown arrives as whole seconds remaining, and adding local time turns it
                // into a deadline on this client's clock. For example, 50 received at local time
                // 10 gives 60. A negative value, sent to a late joiner after the server cooldown
                // has passed, gives a deadline already in the past.
                ioClient.CooldownTime = (float)World.Time + _cooldown.Value;
                ioClient.CooldownBlueprintPath = _cdPath.Value;
                ioClient.OffCooldownBlueprintPath = _nocdPath.Value;
                ioClient.OwningTeamId = _team.Value;

                // Every sync appends an entry. A repeated sync for the same Id leaves two entries,
                // and the lookups in the other handlers use the first match.
                BelroTo.Game.InteractableObjectClientManager.Objects.Add(ioClient);
            }
        }

        private class UpdateInteractableObjectClient : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _id;
            private readonly StringNetworkElement _message;

            public UpdateInteractableObjectClient()
            {
                _id = new IntNetworkElementBits(this, 32);
                _message = new StringNetworkElement(this);
            }

            public override string Name => "UpdateInteractableObjectClient"; //"UpdateInteractableObjectClient"

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                {
                    throw new SystemException("Must be client");
                }

                // An Id with no synced object throws, so this message must arrive after the full
                // sync for that object.
                InteractableObjectClient ioClient = BelroTo.Game.InteractableObjectClientManager.Objects.FirstOrDefault(o => o.Id == _id.Value);
                if (ioClient == null)
                {
                    throw new SystemException("Null IObject trying to be used");
                }
                ioClient.InteractMessage = _message.Value;
            }
        }

        private class SetInteractableObjectCooldown : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _id;
            private readonly StringNetworkElement _message;
            private readonly IntNetworkElementBits _cooldown;

            public SetInteractableObjectCooldown()
            {
                _id = new IntNetworkElementBits(this, 32);
                _message = new StringNetworkElement(this);
                _cooldown = new IntNetworkElementBits(this, 32);
            }

            public override string Name => "SetInteractableObjectCooldown"; //"SetInteractableObjectCooldown"

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                {
                    throw new SystemException("Must be client");
                }

                InteractableObjectClient ioClient = BelroTo.Game.InteractableObjectClientManager.Objects.FirstOrDefault(o => o.Id == _id.Value);
                if (ioClient == null)
                {
                    throw new SystemException("Null IObject trying to be used");
                }
                ioClient.CooldownMessage = _message.Value;
                // Uses the same conversion as the full sync and replaces the previous deadline.
                ioClient.CooldownTime = (float)World.Time + _cooldown.Value;
            }
        }

        private class SetInteractableObjectOwningTeam : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _id;
            private readonly IntNetworkElementBits _team;

            public SetInteractableObjectOwningTeam()
            {
                _id = new IntNetworkElementBits(this, 32);
                _team = new IntNetworkElementBits(this, 32);
            }

            public override string Name => "SetInteractableObjectOwningTeam"; //"SetInteractableObjectOwningTeam"

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                {
                    throw new SystemException("Must be client");
                }

                InteractableObjectClient ioClient = BelroTo.Game.InteractableObjectClientManager.Objects.FirstOrDefault(o => o.Id == _id.Value);
                if (ioClient == null)
                {
                    throw new SystemException("Null IObject trying to be used");
                }
                // AmmoCrate sends team 0 while its point is being captured.
                ioClient.OwningTeamId = _team.Value;
            }
        }

        /// <summary>
        /// This is the only message here that is handled on the server. It turns a client's
        /// interaction with an object Id into a call to that object's OnInteract.
        /// </summary>
        private class SendInteractionToServer : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _id;

            public SendInteractionToServer()
            {
                _id = new IntNetworkElementBits(this, 32);
            }

            public override string Name => "SendInteractionToServer"; //"SendInteractionToServer"

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Server)
                {
                    throw new SystemException("Must be server");
                }

                InteractableObjectServer ioServer = BelroTo.Game.InteractableObjectServerManager.Objects.FirstOrDefault(o => o.Id == _id.Value);
                // An unknown Id or a missing sender is dropped silently, whereas the client
                // handlers throw in that case.
                if (ioServer == null || sender == null)
                {
                    return;
                }
                // The sender is the interacting player. OnInteract applies its own checks, such as
                // the cooldown.
                ioServer.OnInteract(sender);
            }
        }

        private class SendInteractionToClient : AbstractNetmsgAction
        {
            private readonly StringNetworkElement _message;

            public SendInteractionToClient()
            {
                _message = new StringNetworkElement(this);
            }

            public override string Name => "SendInteractionToClient"; //"SendInteractionToClient"

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                {
                    throw new SystemException("Must be client");
                }

                // Shows the server's text, such as the ammo crate's replies, in the general
                // message feed in orange-red.
                GeneralClientMessages.AddMessage(_message.Value, GuiColor.OrangeRed);
            }
        }
    }
}
