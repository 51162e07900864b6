/*
 * Bridges Steam callbacks and the squad flow on the master server. Init registers the Steam
 * callbacks and the lobby-created call result and must run before SetLobbyCreatedHandler, whose
 * result is rebroadcast through the LobbyCreated event to a subscriber such as the squad screen.
 * Most callbacks only log a message; lobby join requests join the Steam lobby and accept the
 * invite on the server, and JoinPlayer asks the server for an address and connects to it.
 */
using BelroTo.Common.Battlegrounds.Squads;
using BelroTo.Mod.GameModes;
using BelroTo.Mod.GameModes.Barracks;
using static BelroTo.Mod.Utils.MasterServer;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Steamworks;

namespace BelroTo.Mod
{
    static class SteamHelper
    {
        /// <summary>
        /// Held in static fields so the registrations stay referenced for the life of the process.
        /// </summary>
        private static Callback<GameServerChangeRequested_t> m_GameServerChangeRequested;
        private static Callback<LobbyEnter_t> m_LobbyEnter;
        private static Callback<LobbyInvite_t> m_LobbyInvite;
        private static Callback<LobbyDataUpdate_t> m_LobbyDataUpdate;
        private static Callback<LobbyChatUpdate_t> m_LobbyChatUpdate;
        private static Callback<GameRichPresenceJoinRequested_t> m_GameRichPresenceJoinRequested;
        private static Callback<FriendRichPresenceUpdate_t> m_FriendRichPresenceUpdate;
        private static Callback<GameLobbyJoinRequested_t> m_GameLobbyJoinRequested;
        private static CallResult<LobbyCreated_t> m_lobbyCreated;

        public static void Init()
        {
            m_LobbyDataUpdate = Callback<LobbyDataUpdate_t>.Create(LobbyDataUpdate);
            m_LobbyInvite = Callback<LobbyInvite_t>.Create(LobbyInvite);
            m_LobbyEnter = Callback<LobbyEnter_t>.Create(LobbyEnter);
            m_GameServerChangeRequested = Callback<GameServerChangeRequested_t>.Create(GameServerChangeRequested);
            m_GameRichPresenceJoinRequested = Callback<GameRichPresenceJoinRequested_t>.Create(AcceptsInviteToGame);
            m_FriendRichPresenceUpdate = Callback<FriendRichPresenceUpdate_t>.Create(FriendRichPresenceUpdate);
            m_GameLobbyJoinRequested = Callback<GameLobbyJoinRequested_t>.Create(GameLobbyJoinRequested);

            m_lobbyCreated = CallResult<LobbyCreated_t>.Create(LobbyCreatedCallResult);
        }

        private static void GameLobbyJoinRequested(GameLobbyJoinRequested_t gameLobbyJoinRequestedT)
        {
            // A join request from the Steam overlay takes the same path as a direct call to
            // OnLobbyJoinRequested.
            OnLobbyJoinRequested(gameLobbyJoinRequestedT.m_steamIDLobby);
        }

        public static void OnLobbyJoinRequested(CSteamID id)
        {
            Game.Message("Lobby join requested");
            // The Steam lobby is joined at once, independent of the server's answer to
            // AcceptInvite.
            SteamMatchmaking.JoinLobby(id);
            My.MasterServer.Post($"api/Squads/AcceptInvite?id={id.m_SteamID.ProcessSteamId()}", "", task =>
            {
                if (task.Response.IsSuccessStatusCode)
                {
                    var res = (AcceptSquadInviteDto) task.Data;
                    // && binds tighter than ||, so the barracks are entered when none exist, or
                    // when the player is in game and the server says to leave the current server;
                    // in game without that flag, the player stays put and only the squad is
                    // updated.
                    if (My.Barracks == null || My.Barracks.IsIngame && res.LeaveCurrentServer)
                    {
                        BarracksGameMode.EnterBarracks();
                    }
                    My.Barracks.Squad.UpdateWithSquadDto(res.Squad);
                }
            }, typeof(AcceptSquadInviteDto));
        }

        private static void FriendRichPresenceUpdate(FriendRichPresenceUpdate_t friendRichPresenceUpdateT)
        {
            Game.Message("Friend rich presence update: " + friendRichPresenceUpdateT.m_steamIDFriend.m_SteamID);
        }

        private static void AcceptsInviteToGame(GameRichPresenceJoinRequested_t gameRichPresenceJoinRequestedT)
        {
            Game.Message("Presense requested O.o: " + gameRichPresenceJoinRequestedT.m_steamIDFriend.m_SteamID);
        }

        public static void SetLobbyCreatedHandler(SteamAPICall_t call)
        {
            Game.Message("Lobby created");
            // Routes the result of this Steam call to LobbyCreatedCallResult; this needs Init to
            // have created m_lobbyCreated first.
            m_lobbyCreated.Set(call);
        }

        public delegate void LobbyCreatedEventHandler(LobbyCreated_t lobbyCreatedT, bool bIoFailure);

        public static event LobbyCreatedEventHandler LobbyCreated;

        private static void LobbyCreatedCallResult(LobbyCreated_t lobbyCreatedT, bool bIoFailure)
        {
            // With no subscriber the result is dropped.
            LobbyCreated?.Invoke(lobbyCreatedT, bIoFailure);
        }

        private static void LobbyInvite(LobbyInvite_t lobbyInviteT)
        {
            Game.Message("Lobby invite");
        }

        private static void LobbyDataUpdate(LobbyDataUpdate_t lobbyDataUpdateT)
        {
            Game.Message("Lobby data update!!!");
        }

        private static void LobbyEnter(LobbyEnter_t lobbyEnterT)
        {
            Game.Message("Lobby enter");
        }

        private static void GameServerChangeRequested(GameServerChangeRequested_t gameServerChangeRequestedT)
        {
            Game.Message("Requested to join server: " + gameServerChangeRequestedT.m_rgchServer);
        }


        public static void InvitePlayer(ulong steamId)
        {
        }

        public static void AcceptInvitationFromPlayer(ulong steamId)
        {
            JoinPlayer(steamId);
        }

        public static void JoinPlayer(ulong steamId)
        {
            My.MasterServer.Get("api/MatchmakingController/JoinPlayerSteam", typeof(string), task =>
            {
                var ip = (string)task.Data;
                // The reply is a plain string: "error" and "serverfull" are status markers that
                // only log a message, and any other value is used as the server address to connect
                // to.
                if (ip == "error")
                {
                    Game.Message("Player is not on server or doesn't exist");
                }
                else if (ip == "serverfull")
                {
                    Game.Message("Server is full");
                }
                else
                {
                    BelroTo.ConnectToServer(ip, 0);
                }
            });
        }
    }
}
