// Stand-in for the Steamworks API (not served by any registry): the ids, handles, enums and
// callback structs that the mod reads. Values are plain data; nothing talks to Steam.
namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong steamId)
        {
            m_SteamID = steamId;
        }
    }

    public struct HAuthTicket
    {
        public static readonly HAuthTicket Invalid = new HAuthTicket(0);

        public uint m_HAuthTicket;

        public HAuthTicket(uint handle)
        {
            m_HAuthTicket = handle;
        }

        public static bool operator ==(HAuthTicket a, HAuthTicket b)
        {
            return a.m_HAuthTicket == b.m_HAuthTicket;
        }

        public static bool operator !=(HAuthTicket a, HAuthTicket b)
        {
            return !(a == b);
        }
    }

    /// <summary>
    /// Handle of an asynchronous call; its result is picked up with CallResult&lt;T&gt;.Set.
    /// </summary>
    public struct SteamAPICall_t
    {
        internal ulong m_SteamAPICall;

        internal SteamAPICall_t(ulong handle)
        {
            m_SteamAPICall = handle;
        }
    }

    public enum EResult
    {
        k_EResultOK = 1
    }

    public enum ELobbyType
    {
        k_ELobbyTypeFriendsOnly = 1
    }

    public enum EFriendFlags
    {
        k_EFriendFlagAll = 0xFFFF
    }

    public struct LobbyCreated_t
    {
        public EResult m_eResult;
        public ulong m_ulSteamIDLobby;
    }

    public struct LobbyEnter_t
    {
        public ulong m_ulSteamIDLobby;
    }

    public struct LobbyInvite_t
    {
    }

    public struct LobbyDataUpdate_t
    {
    }

    public struct LobbyChatUpdate_t
    {
    }

    public struct GameServerChangeRequested_t
    {
        public string m_rgchServer;
    }

    public struct GameRichPresenceJoinRequested_t
    {
        public CSteamID m_steamIDFriend;
    }

    public struct FriendRichPresenceUpdate_t
    {
        public CSteamID m_steamIDFriend;
    }

    public struct GameLobbyJoinRequested_t
    {
        public CSteamID m_steamIDLobby;
    }
}
