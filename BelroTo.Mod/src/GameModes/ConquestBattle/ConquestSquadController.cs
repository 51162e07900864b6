/*
 * Holds the squad list and applies squad changes. On the server, each change to squads, members,
 * leaders or waypoints is made locally and then sent to clients. On the client, the handlers apply
 * those received changes to the same list and to the player's own squad. LeaveSquad and
 * SpawnOnLeader only send requests to the server; local state changes when the server's reply
 * arrives.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.ConquestBattle
{
    class ConquestSquadController
    {
        private static global::BelroTo.Mod.ConquestBattle ConquestBattle => global::BelroTo.Mod.BelroTo.ConquestBattle;

        /// <summary>
        /// Pre-incremented when a squad is created, so the first squad gets id 1. ConquestSquad
        /// sends ids in 16 bits.
        /// </summary>
        int _squadId = 0;

        public List<ConquestSquad> Squads { get; set; }


        public ConquestSquadController()
        {
            Squads = new List<ConquestSquad>();
        }


        // Server
        public void AddNewSquad(Player squadLeader, string name, bool isPrivate)
        {
            // The same object is stored as SquadLeader and as the first member. PlayerLeftSquad
            // relies on this when it compares them by reference.
            var leaderInfo = new MemberSquadInfo()
            {
                PlayerId = squadLeader.Id,
                PlayerRank = SquadPlayerRank.Leader,
                PlayerName = squadLeader.Name
            };
            var squad = new ConquestSquad
            {
                Id = ++_squadId,
                TeamId = squadLeader.Get<PlayerData>().Team.Id,
                Name = name,
                PrivateSquad = isPrivate,
                Members = new List<MemberSquadInfo> { leaderInfo },
                SquadLeader = leaderInfo,
                BannedPlayers = new List<int> {}
            };
            Squads.Add(squad);

            // Private squads are not announced. The join handler below also sends nothing for
            // private squads.
            if (!isPrivate)
            {
                ConquestBattleNetworkSquads.SquadCreated.SendToInitializedClients(
                    player => player != Network.MyPlayer && player.Get<PlayerData>().Team.Id == squad.TeamId,
                    squad);
            }
        }

        // Server
        public void PlayerJoinSquad(Player newMember, ConquestSquad squad)
        {
            var stub = new MemberSquadInfo()
            {
                PlayerRank = SquadPlayerRank.Member,
                PlayerId = newMember.Id,
                PlayerName = newMember.Name
            };
            squad.Members.Add(stub);

            if (!squad.PrivateSquad)
            {
                ConquestBattleNetworkSquads.PlayerJoinSquad.SendToInitializedClients(
                    player => player != Network.MyPlayer && player.Get<PlayerData>().Team.Id == squad.TeamId,
                    stub, squad.Id);
            }
        }

        // Server
        public void PlayerLeftSquad(int playerId, ConquestSquad squad)
        {
            // Throws if the squad is null or the player is not a member.
            var stub = squad?.Members.FirstOrDefault(p => p.PlayerId == playerId);
            if (stub == null)
            {
                throw new Exception("null player or squad");
            }

            Game.Message("PlayerLeftSquad");
            squad.Members.Remove(stub);
            // The departure is sent before any leader change or destroy message, so clients remove
            // the member first.
            ConquestBattleNetworkSquads.PlayerLeftSquad.SendToInitializedClientsExcludeServer(playerId, squad.Id);
            // The earliest remaining member becomes leader, since members are appended in join
            // order. For example, with members A (leader), B and C, if A leaves then B leads.
            if (squad.SquadLeader == stub && squad.Members.Count > 0)
            {
                var newLeader = squad.Members[0];
                squad.SquadLeader = newLeader;
                ConquestBattleNetworkSquads.SquadChangedLeader.SendToInitializedClientsExcludeServer(newLeader.PlayerId, squad.Id);
            }
            else if (squad.Members.Count == 0)
            {
                // An emptied squad is removed from the list held by ConquestControllers.Squads and
                // its destruction is broadcast.
                ConquestControllers.Squads.Squads.Remove(squad);
                ConquestBattleNetworkSquads.SquadDestroyed.SendToInitializedClientsExcludeServer(squad.Id);
            }
        }

        // Server
        public void SetSquadWaypoint(ConquestSquad squad, Vector3 wayppoint)
        {
            Game.Message($"SetSquadWaypoint squad{squad}");
            squad.Waypoint = wayppoint;
            // The member ids are captured so that only squad members receive the waypoint, whether
            // the squad is private or not.
            var squadMembers = squad.Members.Select(m => m.PlayerId).ToList();
            ConquestBattleNetworkSquads.SetWaypoint.SendToInitializedClients(
                player => squadMembers.Contains(player.Id),
                squad.Id, wayppoint);
        }

        // Client
        public void SetSquadWaypointClient(ConquestSquad squad, Vector3 wayppoint)
        {
            Game.Message($"SetSquadWaypointClient squad{squad}");
            squad.Waypoint = wayppoint;
        }

        // Client
        public void AddSquadsClient(List<ConquestSquad> squads)
        {
            // A null list is ignored. Squads are appended without any check for duplicate ids.
            squads?.ForEach(s => { Squads.Add(s); });
        }

        public void SpawnOnLeader()
        {
            // Expects the client to be in a squad, because it reads PlayerSquad.SquadLeader
            // directly.
            ConquestBattleNetworkSquads.RespawnOnLeaderRequest.SendToServer(ConquestBattle.Client.PlayerSquad.SquadLeader.PlayerId);
        }

        // Client
        public void LeaveSquad()
        {
            var squad = ConquestBattle.Client.PlayerSquad;
            if (squad == null)
            {
                Game.Message("You are not in squad!");
                return;
            }

            // Nothing changes locally here. The squad is cleared when the server's PlayerLeftSquad
            // reaches PlayerLeftSquadClient.
            ConquestBattleNetworkSquads.PlayerLeftSquad.SendToServer(Network.MyPlayer.Id, squad.Id);
        }

        // Client
        public void SquadChangedLeader(int playerId, ConquestSquad squad)
        {
            var stub = squad?.Members.FirstOrDefault(p => p.PlayerId == playerId);
            
            if (stub == null)
            {
                throw new Exception("null player or squad");
            }
            squad.SquadLeader = stub;
        }

        // Client
        public void PlayerLeftSquadClient(int playerId, ConquestSquad squad)
        {
            Game.Message("PlayerLeftSquadClient");
            // When the local player is the one leaving, the client drops its squad reference and
            // returns without editing that squad's member list.
            if (playerId == Network.MyPlayer.Id)
            {
                Game.Message("PlayerLeftSquadClient PlayerSquad = null");
                ConquestBattle.Client.PlayerSquad = null;
                return;
            }
            var stub = squad?.Members.FirstOrDefault(p => p.PlayerId == playerId);
            
            if (stub == null)
            {
                throw new Exception("null player or squad");
            }
            squad.Members.Remove(stub);
        }
    }
}
