using BelroTo.Sdk;
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals.Network
{
    /// <summary>
    /// Static wrapper over engine internal calls. Each public member checks its managed arguments
    /// and then forwards them, and the engine's NetworkError result is returned unchanged.
    /// </summary>
    public static class Network
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static NetworkError INTL_Host(
            int port,
            string password,
            string overridePassword,
            string[] checkedFiles
        );

        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static NetworkError INTL_Connect(
            string address,
            int port,
            string password,
            string overridePassword,
            string[] checkedFiles
        );

        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static void INTL_Stop();

        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static int INTL_Ping(int address, int timeout);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static Player INTL_GetPlayerById(int id);

        [MethodImpl(MethodImplOptions.InternalCall)]
        internal static extern bool INTL_IteratePlayer(ref int id);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static Player INTL_GetMyPlayer();

        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static NetworkMode INTL_GetMode();

        /// <summary>
        /// A single shared enumerable is handed out by Players. Enumeration walks ids through
        /// INTL_IteratePlayer, so this object holds no player list of its own.
        /// </summary>
        private static PlayerEnumerable __players = new PlayerEnumerable();

        /// <summary>
        /// Hosts a server and immediately begins synchronizing a subset of resources with other connections.
        /// </summary>
        public static NetworkError Host(int port, string password = "", string overridePassword = "", string[] checkedFiles = null)
        {
            // Ports outside 0..65535 are rejected here before reaching the engine. Null passwords
            // are rejected as well, while an empty string is the default and passes through.
            if (port < 0 || port > 65535)
                throw new ArgumentOutOfRangeException(nameof(port));
            if (password == null)
                throw new ArgumentNullException(nameof(password));
            if (overridePassword == null)
                throw new ArgumentNullException(nameof(overridePassword));

            return INTL_Host(
                port,
                password,
                overridePassword,
                checkedFiles
            );
        }

        /// <summary>
        /// Connects to a hosting server and immediately begins downloading files, and subscribing to content.
        /// </summary>
        public static NetworkError Connect(
            string address,
            int port,
            string password = "",
            string overridePassword = "",
            string[] checkedFiles = null)
        {
            if (address == null)
                throw new ArgumentNullException(nameof(address));
            // Checks match Host's, plus a null address. The address string is passed through
            // unparsed, so its format is left to the engine.
            if (port < 0 || port > 65535)
                throw new ArgumentOutOfRangeException(nameof(port));
            if (password == null)
                throw new ArgumentNullException(nameof(password));
            if (overridePassword == null)
                throw new ArgumentNullException(nameof(overridePassword));

            return INTL_Connect(
                address,
                port,
                password,
                overridePassword,
                checkedFiles
            );
        }

        /// <summary>
        /// Immediately stops any active network session and restores the world to its previous unsynchronized state.
        /// </summary>
        public static void Stop() => INTL_Stop();

        /// <summary>
        /// Tries to reach out to an IP address, and returns the time it takes to receive a response.
        /// </summary>
        /// <param name="address">The IP address to check.</param>
        /// <returns>The response time in milliseconds, or -1 on error.</returns>
        public static int Ping(IPAddress address, int timeout)
        {
            // The address is packed into one 32-bit int for the engine, so only four-byte IPv4
            // addresses fit. Without this check an IPv6 address would have its first four of
            // sixteen bytes read silently.
            if(address.AddressFamily != AddressFamily.InterNetwork)
                throw new ArgumentException("Only IPv4 is supported", nameof(address));

            return INTL_Ping(BitConverter.ToInt32(address.GetAddressBytes(), 0), timeout);
        }

        /// <summary>
        /// Returns the player instance matching the specified identifier.
        /// </summary>
        public static Player GetPlayerById(int id) => INTL_GetPlayerById(id);

        /// <summary>
        /// The current server instance, or null if a session is not active.
        /// </summary>
        public static Player ServerPlayer => GetPlayerById(0);

        /// <summary>
        /// Local player instance - this can be any player in a session.
        /// </summary>
        public static Player MyPlayer => INTL_GetMyPlayer();

        /// <summary>
        /// Identifies whether an independent, sandboxed or active session exists.
        /// </summary>
        public static NetworkMode Mode => INTL_GetMode();

        /// <summary>
        /// True if the local machine takes part in a session as a client.
        /// </summary>
        public static bool IsClient => Mode == NetworkMode.Client;

        /// <summary>
        /// True if there is a server instance or a listening connection for any number of clients.
        /// </summary>
        public static bool IsServer => Mode == NetworkMode.Server;

        /// <summary>
        /// Enumerates all players in the current session.
        /// </summary>
        public static PlayerEnumerable Players => __players;
    }
}
