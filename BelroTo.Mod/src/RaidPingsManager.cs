/*
 * Handles team pings in raid mode in three roles. OnPingSent limits the local player to one ping
 * every 5 seconds before sending it to the server. OnPlayerPinged skips a player already in
 * RecentPingers, and otherwise relays the ping to clients and records its time. OnPingReceieved
 * turns a relayed ping into a chat alert for teammates. Update prunes RecentPingers each battle
 * frame, so a player can be relayed again 5 seconds after their last relayed ping.
 */
using BelroTo.Common;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod
{
    class RaidPingsManager
    {
        /// <summary>
        /// Maps each player's raid data to the world time of their last relayed ping.
        /// </summary>
        public Dictionary<RaidPlayerData, double> RecentPingers = new Dictionary<RaidPlayerData, double>();

        private const float PING_COOLDOWN = 5;

        private float last_ping;

        public RaidPingsManager()
        {
            BattleEvent.BattleFrameStarted(Update);
        }

        private void Update(float time)
        {
            // Builds a new dictionary of the surviving entries instead of removing entries from
            // the one being walked.
            Dictionary<RaidPlayerData, double> new_dict = new Dictionary<RaidPlayerData, double>();

            for (int i = 0; i < RecentPingers.Count; i++)
            {
                KeyValuePair<RaidPlayerData, double> pinger = RecentPingers.ElementAt(i);

                // Example: a ping at 100.0 is kept until World.Time reaches 105.0.
                if (pinger.Value + PING_COOLDOWN > World.Time)
                {
                    new_dict.Add(pinger.Key, pinger.Value);
                }
            }
            RecentPingers = new_dict;
        }

        public void OnPlayerPinged(Player player, bool map_ping, int point_id)
        {
            RaidPlayerData rpd = player.Get<RaidPlayerData>();

            if (RecentPingers.ContainsKey(rpd))
                return;

            RaidNetworkMessages.SendPingToClient.SendToInitializedClientsExcludeServer(player.Id, point_id, map_ping);
            RecentPingers.Add(rpd, World.Time);

        }

        public void OnPingSent(bool map_ping, int point_id)
        {
            // Because last_ping starts at 0, pings within the first 5 seconds of world time are
            // also dropped.
            if ((float)World.Time - last_ping < PING_COOLDOWN)
            {
                return;
            }
            last_ping = (float)World.Time;
            RaidNetworkMessages.SendPingToServer.SendToServer(point_id, map_ping);
        }

        public void OnPingReceieved(int player_id, bool map_ping, int point_id)
        {
            string message = "";

            Player player = Network.GetPlayerById(player_id);

            if (player == null)
                return;

            RaidPlayerData rpd = player.Get<RaidPlayerData>();

            // Pings from a player with no raid data, or on a different team from the local player,
            // are dropped silently.
            if (rpd == null || rpd.Team.Id != Network.MyPlayer.Get<RaidPlayerData>().Team.Id)
                return;
            
            bool is_attacker = RaidGamemode.IsAttackersTeam(rpd.Team.Id);

            message += rpd.Name;

            if (map_ping)
            {
                // The wording depends on the local team's side and on the point's capture state. A
                // state not listed leaves the message as just the name.
                RaidCaptureState state = BelroTo.Raid.Client.AdjacencyMap.GetPointCaptureState(point_id);
                if (is_attacker)
                {
                    switch (state)
                    {
                        case RaidCaptureState.Assaulted:
                            message += " wants to reinforce " + RaidGamemode.GetPointName(point_id) + "!";
                            break;
                        case RaidCaptureState.AttackerCaptured:
                            message += " wants to assist " + RaidGamemode.GetPointName(point_id) + "!";
                            break;
                        case RaidCaptureState.DefenderContested:
                            message += " wants to attack " + RaidGamemode.GetPointName(point_id) + "!";
                            break;
                        case RaidCaptureState.AttackerContested:
                            message += " wants to defend " + RaidGamemode.GetPointName(point_id) + "!";
                            break;
                    }
                }
                else
                {
                    switch (state)
                    {
                        case RaidCaptureState.Assaulted:
                            message += " wants to recapture " + RaidGamemode.GetPointName(point_id) + "!";
                            break;
                        case RaidCaptureState.AttackerCaptured:
                            message += " wants to disrupt " + RaidGamemode.GetPointName(point_id) + "!";
                            break;
                        case RaidCaptureState.AttackerContested:
                            message += " wants to recapture " + RaidGamemode.GetPointName(point_id) + "!";
                            break;
                        case RaidCaptureState.DefenderContested:
                            message += " wants to defend " + RaidGamemode.GetPointName(point_id) + "!";
                            break;
                    }
                }
            }
            else
            {
                // Pings that are not map pings always use the aid-request wording, whatever the
                // state.
                message += " is requesting aid at " + RaidGamemode.GetPointName(point_id) + "!";
            }

            
            BelroTo.Raid.IngameChatModular.AddAlertMessage(message);
        }
    }
}
