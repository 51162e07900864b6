using BelroTo.Sdk.Internals;
using System;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals.Network
{
    /// <summary>
    /// Every member reads or writes engine state keyed by Id on each access, and no values are
    /// cached. Two reads of Ping or ControlFlags can therefore return different results.
    /// </summary>
    public class Player : GameObject
    {
        /// <summary>
        /// A message has been received over a given channel.
        /// </summary>
        public event PlayerMessageReceivedEventHandler MessageReceived;

        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static string INTL_GetName(int playerId);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static int INTL_GetPing(int playerId);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static ulong INTL_GetSteamId(int playerId);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static Agent INTL_GetAgent(int playerId);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static uint INTL_SendMessage(int playerId, int channel, MessageReliability reliability, float timeout, IntPtr ptr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static void INTL_SetDropTest(int playerId, int channel, uint messageID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static void INTL_CancelMessage(int playerId, int channel, uint messageId);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static void INTL_Kick(int playerId, string reason);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static ulong INTL_GetControlFlags(int playerId);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static void INTL_SetControlFlags(int playerId, ulong value);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static Vector3 INTL_GetControlPosition(int playerId);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static void INTL_SetControlPosition(int playerId, ref Vector3 value);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static Vector3 INTL_GetControlDirection(int playerId);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static void INTL_SetControlDirection(int playerId, ref Vector3 value);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static void INTL_GetDebugStats(int playerId, int channel, ref PlayerChannelDebugStats stats);

        /// <summary>
        /// A message has been received over a given channel.
        /// </summary>
        /// <param name="sender">The player that sent the message.</param>
        /// <param name="channel">The channel on which the message was received.</param>
        /// <param name="messagePtr">A pointer to the native message instance, do not store.</param>
        private void OnMessageReceived(Player sender, int channel, IntPtr messagePtr)
        {
            // The native message is wrapped for this dispatch only. Handlers must not keep the
            // Message or its pointer after they return.
            var message = new Message(messagePtr);
            // Handlers receive this player as the receiver and sender as the origin. Nothing
            // happens when no handler is subscribed.
            this.MessageReceived?.Invoke(this, sender, channel, message);
        }

        /// <summary>
        /// The name of the player as reported by Steam.
        /// </summary>
        public string Name => INTL_GetName(Id);

        /// <summary>
        /// The latency to the player.
        /// </summary>
        public int Ping => INTL_GetPing(Id);

        /// <summary>
        /// The unique Steam GUID of the player.
        /// </summary>
        public ulong SteamId => INTL_GetSteamId(Id);

        /// <summary>
        /// Attempts to resolve the agent this player is currently controlling.
        /// </summary>
        public Agent Agent => INTL_GetAgent(Id);

        /// <summary>
        /// Assigned locomotion control flags for the player's current agent.
        /// </summary>
        public ulong ControlFlags
        {
            get => INTL_GetControlFlags(Id);
            // Writes replace the whole flag set. To change one bit, read the current value, modify
            // that bit and write the result back.
            set => INTL_SetControlFlags(Id, value);
        }

        /// <summary>
        /// Synchronized target position of the player.
        /// </summary>
        public Vector3 ControlPosition
        {
            get => INTL_GetControlPosition(Id);
            // The value is passed by ref to avoid copying the struct at the call. Only the
            // setter's local copy is affected, so the caller's vector is never changed.
            set => INTL_SetControlPosition(Id, ref value);
        }

        /// <summary>
        /// Synchronized target direction of the player.
        /// </summary>
        public Vector3 ControlDirection
        {
            get => INTL_GetControlDirection(Id);
            set => INTL_SetControlDirection(Id, ref value);
        }

        /// <summary>
        /// Dispatches a message to a participating player instance.
        /// </summary>
        /// <param name="channel">The lane to send this message on.</param>
        /// <param name="reliability">Reliability strategy to use for this message.</param>
        /// <param name="timeout">Disconnect this player when the message is undeliverable after this amount of time.</param>
        /// <param name="message">The message to send.</param>
        /// <returns>An integer identifier for the outgoing message. Each channel has its own pool of identifiers.</returns>
        public uint SendMessage(int channel, MessageReliability reliability, float timeout, Message message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            // Empty messages are refused before any native call, so the engine never receives a
            // zero-size payload. GetPtrOrThrow throws if the message has no native pointer.
            if (message.Size <= 0) throw new ArgumentException("message size must be greater than 0", nameof(message));

            // The returned id only has meaning together with its channel. SetDropTest and
            // CancelMessage need the same channel and id pair.
            return INTL_SendMessage(Id, channel, reliability, timeout, message.GetPtrOrThrow());
        }

        /// <summary>
        /// Sets a test that allows the underlying library to drop a specific message.
        /// </summary>
        /// <param name="channel">The channel the outgoing message is attached to.</param>
        /// <param name="messageID">The layer-specific message ID.</param>
        public void SetDropTest(int channel, uint messageID) => INTL_SetDropTest(Id, channel, messageID);

        /// <summary>
        /// Cancels a queued or outbound message so it will not be sent.
        /// </summary>
        /// <param name="channel">The channel the outgoing message is attached to.</param>
        /// <param name="messageId">The layer-specific message ID.</param>
        public void CancelMessage(int channel, uint messageId) => INTL_CancelMessage(Id, channel, messageId);

        /// <summary>
        /// Immediately disconnects the player from the session with a given reason.
        /// </summary>
        public void Kick(string reason) => INTL_Kick(Id, reason);

        /// <summary>
        /// Creates a new player instance to aggregate player resources.
        /// </summary>
        public Player() { }

        /// <summary>
        /// Fetches debugging stats for a given channel.
        /// </summary>
        /// <param name="channel">The channel to fetch debug stats for.</param>
        /// <returns>Gathered debug statistics.</returns>
        public PlayerChannelDebugStats GetDebugStats(int channel)
        {
            // The struct starts at default values and the engine fills it through the ref. Any
            // field the engine leaves untouched stays zeroed.
            var stats = new PlayerChannelDebugStats();
            INTL_GetDebugStats(Id, channel, ref stats);
            return stats;
        }
    }
}
