// Stand-in for the Steamworks API (not served by any registry): a machine where Steam runs and a
// user is signed in, on the default branch (no beta), with no friends and no overlay. Calls answer
// with values built from their inputs; lobbies live only in this process.
using System;

namespace Steamworks
{
    public static class SteamApps
    {
        public static bool GetCurrentBetaName(out string pchName, int cchNameBufferSize)
        {
            pchName = string.Empty;
            return false;
        }
    }

    public static class SteamGameServerApps
    {
        public static bool GetCurrentBetaName(out string pchName, int cchNameBufferSize)
        {
            pchName = string.Empty;
            return false;
        }
    }

    public static class SteamUser
    {
        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            return AuthTickets.Issue(pTicket, cbMaxTicket, out pcbTicket);
        }

        public static void CancelAuthTicket(HAuthTicket hAuthTicket)
        {
        }
    }

    public static class SteamGameServer
    {
        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            return AuthTickets.Issue(pTicket, cbMaxTicket, out pcbTicket);
        }

        public static void CancelAuthTicket(HAuthTicket hAuthTicket)
        {
        }
    }

    internal static class AuthTickets
    {
        private static int s_lastTicket;

        /// <summary>
        /// Fills the asked size of the buffer with bytes of a new ticket handle.
        /// </summary>
        internal static HAuthTicket Issue(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            var handle = new HAuthTicket((uint)System.Threading.Interlocked.Increment(ref s_lastTicket));
            int size = Math.Min(cbMaxTicket, pTicket.Length);
            byte[] seed = BitConverter.GetBytes(handle.m_HAuthTicket);
            for (int i = 0; i < size; i++)
            {
                pTicket[i] = (byte)(seed[i % seed.Length] ^ i);
            }
            pcbTicket = (uint)size;
            return handle;
        }
    }

    public static class SteamFriends
    {
        public static int GetFriendCount(EFriendFlags iFriendFlags)
        {
            return 0;
        }

        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags)
        {
            return new CSteamID(0);
        }

        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            return string.Empty;
        }

        public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby)
        {
        }
    }

    public static class SteamMatchmaking
    {
        // Lobby ids are chat-type ids in the public universe, numbered from this base.
        private const ulong LobbyIdBase = 0x0186000000000000UL;
        private static long s_lastLobby;

        /// <summary>
        /// Creates the lobby at once; its LobbyCreated_t waits for CallResult&lt;LobbyCreated_t&gt;.Set.
        /// </summary>
        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            var created = new LobbyCreated_t
            {
                m_eResult = EResult.k_EResultOK,
                m_ulSteamIDLobby = LobbyIdBase + (ulong)System.Threading.Interlocked.Increment(ref s_lastLobby)
            };
            return ApiCalls.Complete(created);
        }

        public static void JoinLobby(CSteamID steamIDLobby)
        {
            Callback<LobbyEnter_t>.Raise(new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID });
        }

        public static void LeaveLobby(CSteamID steamIDLobby)
        {
        }
    }
}
