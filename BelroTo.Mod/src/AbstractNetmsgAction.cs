/*
 * Defines the base for typed network message actions and the fields that make up their payloads.
 * An action registers itself with BelroTo.Game.NetMsg when constructed, and each
 * AbstractNetworkElement passed that action appends itself to the action's Elements list, so the
 * order in which elements are constructed is the order in which values are written and read.
 * Senders build one Message, holding the Id header and then each element's value, and hand it to
 * FinishSendingToPlayer for every recipient. That method either sends the message directly or
 * splits it into numbered packs through the big-message channel. ParseMessage reads the elements
 * back in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    public abstract class AbstractNetmsgAction
    {
        /// <summary>
        /// The public constructor always registers the action; subclasses that must not be
        /// registered call the protected overload with false.
        /// </summary>
        public AbstractNetmsgAction()
            : this(true)
        { }

        /// <summary>
        /// Element order here defines the payload layout, so senders and ParseMessage agree only
        /// while the list keeps the order in which elements were constructed.
        /// </summary>
        public List<AbstractNetworkElement> Elements = new List<AbstractNetworkElement>();

        public int Id { get; set; }

        protected AbstractNetmsgAction(bool add)
        {
            if (add)
                BelroTo.Game.NetMsg.AddAction(this);
        }

        public abstract string Name { get; }

        public abstract void OnMessageReceived(Player sender, NetmsgConnection connection);

        /// <summary>
        /// Default channel used whenever a send passes -1 or the message goes through the
        /// big-message path.
        /// </summary>
        protected virtual int Channel
        {
            get { return 0; }
        }

        protected Message CreateMessageAndFillHeader()
        {
            Message message = new Message();
            // The Id is written before any element value, with 2 << 2 (which evaluates to 8) as
            // the second argument.
            message.PutInt(Id, 2 << 2, 0);
            return message;
        }

        /// <summary>
        /// Each data[i] goes to Elements[i], so data must hold at least Elements.Count values or
        /// indexing throws IndexOutOfRangeException; extra values are ignored.
        /// </summary>
        protected Message CreateAndFillMessage(params object[] data)
        {
            Message message = CreateMessageAndFillHeader();
            for (int i = 0; i < Elements.Count; i++)
                Elements[i].MessagePut(message, data[i]);
            return message;
        }

        /// <summary>
        /// Returns the id from player.SendMessage, or uint.MaxValue when the message was split into
        /// packs, which SendToClientWithDropTest uses as the "no id" sentinel.
        /// </summary>
        public uint FinishSendingToPlayer(Message message, Player player, bool senderIsClient, int channel = -1, MessageReliability reliability = MessageReliability.Reliable, float timeout = -1f)
        {
            uint messageId = uint.MaxValue;
            // Actions whose Name is listed in MessageWithoutLogging skip the log; every other send
            // is logged once per recipient, before any size check.
            if (!BelroTo.Game.NetMsg.MessageWithoutLogging.Contains(Name))
                BelroTo.Game.NetMsg.AddLogEntry(this, player, message);
            if (message.Size <= 3000u)
            {
                // A zero-size message is reported but still sent.
                if (message.Size == 0)
                    global::BelroTo.Sdk.Internals.Game.Message("ZERO SIZE MESSAGE: " + Name, uint.MaxValue);
                // A channel argument of -1 means use the action's Channel property.
                messageId = player.SendMessage(channel == -1 ? Channel : channel, reliability, timeout, message);
            }
            else
            {
                // 2 << 10 is 2048. The pack path ignores the channel, reliability and timeout
                // arguments and always uses Channel.
                const int BytePerMessage = 2 << 10;
                const int ByteToSendEachPack = 256;

                // Ceiling division: a Size of 5000 gives (4999 / 2048) + 1 = 3 packs, the last
                // carrying 5000 - 2 * 2048 = 904.
                var packsCountShort = (int)(message.Size - 1) / BytePerMessage + 1;
                // One buffer is reused for every pack; each pack's BitArray is built from it
                // before the next TakeBits.
                var data = new Byte[ByteToSendEachPack];
                for (var i = 0; i < packsCountShort; ++i)
                {
                    if (i == packsCountShort - 1)
                    {
                        var bitsInPacket = (Int32)(message.Size - (i * BytePerMessage));
                        message.TakeBits(data, bitsInPacket);
                        // Setting Length trims the BitArray to the pack's size, so only the taken
                        // bits are sent.
                        var nowSendData = new System.Collections.BitArray(data) {Length = bitsInPacket};
                        // senderIsClient picks the direction: packs go to the server, otherwise to
                        // this player.
                        if (senderIsClient)
                            BelroTo.Game.NetMsg.BigMessage.SendToServerCustomChannel(Channel, Id, packsCountShort, i, nowSendData);
                        else
                            BelroTo.Game.NetMsg.BigMessage.SendToClientCustomChannel(player, Channel, Id, packsCountShort, i, nowSendData);
                    }
                    else
                    {
                        message.TakeBits(data, BytePerMessage);
                        var nowSendData = new System.Collections.BitArray(data) { Length = BytePerMessage };
                        if (senderIsClient)
                            BelroTo.Game.NetMsg.BigMessage.SendToServerCustomChannel(Channel, Id, packsCountShort, i, nowSendData);
                        else
                            BelroTo.Game.NetMsg.BigMessage.SendToClientCustomChannel(player, Channel, Id, packsCountShort, i, nowSendData);
                    }
                }
            }
            return messageId;
        }

        public void SendToInitializedClientsExcludeServer(params object[] data)
        {
            // Throws on non-server peers; the message is built once and the same instance is
            // reused for every recipient.
            if(Network.IsServer == false) throw new Exception("Can be invoked only on server");            
            Message message = CreateAndFillMessage(data);            
            // The UserData null test comes before Get<PlayerData>() so short-circuiting keeps Get
            // from running on players without data.
            foreach (var player in Network.Players.Where(player => player != Network.ServerPlayer && player.UserData != null && player.Get<PlayerData>().Initialized))
                FinishSendingToPlayer(message, player, false);
        }

        public void SendToInitializedClientsForAgents(HashSet<Agent> agents, params object[] data)
        {
            if (Network.IsServer == false) throw new Exception("Can be invoked only on server");
            Message message = CreateAndFillMessage(data);
            // Players with no agent are included as well as those whose agent is in the set; these
            // sends are Unreliable with a timeout of 1.
            foreach (var player in Network.Players.Where(player => player != Network.ServerPlayer && player.UserData != null && player.Get<PlayerData>().Initialized && (player.Agent == null || agents.Contains(player.Agent))))
                FinishSendingToPlayer(message, player, false, -1, MessageReliability.Unreliable, 1f);
        }

        /// <summary>
        /// Unlike the ExcludeServer variants, this overload has no server check and does not skip
        /// Network.ServerPlayer.
        /// </summary>
        public void SendToInitializedClients(params object[] data)
        {
            Message message = CreateAndFillMessage(data);
            foreach (var player in Network.Players.Where(player => player.UserData != null && player.Get<PlayerData>().Initialized))
                FinishSendingToPlayer(message, player, false);
        }

        public void SendToInitializedClients(Func<Player, bool> predicate, params object[] data)
        {
            Message message = CreateAndFillMessage(data);
            // The caller's predicate runs first, for every player, before the UserData and
            // Initialized checks.
            foreach (var player in Network.Players.Where(player => predicate.Invoke(player) && player.UserData != null && player.Get<PlayerData>().Initialized))
                FinishSendingToPlayer(message, player, false);
        }

        public void SendToInitializedClientsExcludeServerAndPlayer(Player playerToExclude, params object[] data)
        {
            if (Network.IsServer == false) throw new Exception("Can be invoked only on server");
            Message message = CreateAndFillMessage(data);
            foreach (var player in Network.Players.Where(player => player != Network.ServerPlayer && player != playerToExclude && player.UserData != null && player.Get<PlayerData>().Initialized))
                FinishSendingToPlayer(message, player, false);
        }

        public void SendToClient(Player player, params object[] data)
        {
            // A null or invalid player returns silently before the server check, so this case does
            // not throw even on a client.
            if (player == null || player.Valid == false) return;
            if (Network.IsServer == false) throw new Exception("Can be invoked only on server");
            Message message = CreateAndFillMessage(data);
            FinishSendingToPlayer(message, player, false);
        }

        public void SendToClientWithDropTest(Player player, params object[] data)
        {
            if (player == null || player.Valid == false) return;
            if (Network.IsServer == false) throw new Exception("Can be invoked only on server");
            Message message = CreateAndFillMessage(data);
            var messageId = FinishSendingToPlayer(message, player, false);
            // A drop test is set only when a direct send produced an id; split messages return the
            // sentinel and are skipped.
            if (messageId != uint.MaxValue)
                player.SetDropTest(Channel, messageId);
        }

        public void SendToServer(params object[] data)
        {
            Message message = CreateAndFillMessage(data);
            FinishSendingToPlayer(message, Network.ServerPlayer, true);
        }

        public void SendToClientCustomChannel(Player player, int channel, params object[] data)
        {
            if (player == null || player.Valid == false) return;
            if (Network.IsServer == false) throw new Exception("Can be invoked only on server");
            Message message = CreateAndFillMessage(data);
            FinishSendingToPlayer(message, player, false, channel);
        }

        public void SendToServerCustomChannel(int channel, params object[] data)
        {
            Message message = CreateAndFillMessage(data);
            FinishSendingToPlayer(message, Network.ServerPlayer, true, channel);
        }

        public void SendToServerUnreliable(MessageReliability reliability, float timeout, params object[] data)
        {
            Message message = CreateAndFillMessage(data);
            FinishSendingToPlayer(message, Network.ServerPlayer, true, -1, reliability, timeout);
        }

        /// <summary>
        /// Reads each element in list order, matching the order used by CreateAndFillMessage;
        /// subclasses may override.
        /// </summary>
        public virtual void ParseMessage(Message message, Player sender)
        {
            for (int elementId = 0; elementId < Elements.Count; elementId++)
                Elements[elementId].MessageGet(message, sender);
        }
    }

    public abstract class AbstractNetworkElement
    {
        /// <summary>
        /// With a null action the element is created but not added to any Elements list.
        /// </summary>
        public AbstractNetworkElement(AbstractNetmsgAction action)
        {
            Action = action;
            if (action != null)
                action.Elements.Add(this);
        }

        public AbstractNetmsgAction Action { get; private set; }

        public abstract void MessagePut(Message message, object obj);

        public abstract void MessageGet(Message message, Player sender);
    }

    internal abstract class AbstractNetworkElement<TValue> : AbstractNetworkElement
    {
        public AbstractNetworkElement(AbstractNetmsgAction action)
            : base(action)
        { }

        public TValue Value { get; protected set; }

        public abstract void MessagePut(Message message, TValue value);

        /// <summary>
        /// Null passes the type check and is cast directly; for a value-type TValue that unboxing
        /// throws NullReferenceException. Any other mismatched type throws before anything is
        /// written.
        /// </summary>
        public override void MessagePut(Message message, object obj)
        {
            if (obj != null)
                if (!(obj is TValue))
                    throw new Exception("Can't cast " + obj.GetType() + "to" + typeof(TValue));

            MessagePut(message, (TValue)obj);
        }
    }
}
