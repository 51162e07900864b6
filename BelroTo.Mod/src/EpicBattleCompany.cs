/*
 * A company is a group of players sharing one ticket pool and one spawn position. It keeps player
 * data and player ids in parallel lists, and only the ids travel over the network. On the server,
 * SpawnPlayers spends a ticket per waiting player. Once the pool is empty, it moves the company's
 * dead players to other companies of the same team. FromNetmsg rebuilds the player objects from
 * the ids and points each player back at this company.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.EpicBattle;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    class EpicBattleCompany : INetmsgTransmissionType
    {
        /// <summary>
        /// Each player id in the list is written with a 12-bit int element.
        /// </summary>
        private static ListNetworkElement<int> _playersNetworkElement = new ListNetworkElement<int>(length: 7, singleElementElement: new IntNetworkElementBits(null, 12, 0));
        
        public int Id { get; set; }
        public int Tickets { get; set; }
        private int _maxPlayers;
        public EpicBattleSpawnPosition SpawnPosition { get; set; }
        public List<AbstractItemBlueprint> Gear;
        public string JoinCode { get; set; }
        private List<EpicBattlePlayerData> _assignedPlayers;
        private List<int> _assignedPlayersIds;

        /// <summary>
        /// The cap is the smaller of tickets and the configured maximum. With Tickets 5 and
        /// _maxPlayers 10 the result is 5, and at 0 tickets it is 0. That gives an empty company no
        /// free slots in the MaxPlayers - PlayersCount ranking.
        /// </summary>
        public int MaxPlayers
        {
            get => Math.Min(Tickets, _maxPlayers);
            set => _maxPlayers = value;
        }

        public int PlayersCount => _assignedPlayers.Count;

        /// <summary>
        /// Stores the caller's list itself and derives the id list once. AddPlayer and RemovePlayer
        /// then keep both lists in step. Until this or FromNetmsg runs, both lists are null, so
        /// PlayersCount and AddPlayer throw.
        /// </summary>
        public void SetPlayers(List<EpicBattlePlayerData> players)
        {
            this._assignedPlayers = players;
            _assignedPlayersIds = players.Select(data => data.Id).ToList();
        }

        public void AddPlayer(EpicBattlePlayerData player)
        {
            _assignedPlayers.Add(player);
            _assignedPlayersIds.Add(player.Id);
        }

        public void RemovePlayer(EpicBattlePlayerData player)
        {
            _assignedPlayers.Remove(player);
            _assignedPlayersIds.Remove(player.Id);
        }
        
        public IEnumerable<EpicBattlePlayerData> AssignedPlayers
        {
            get => _assignedPlayers;
            // Only a List<EpicBattlePlayerData> can be assigned; any other sequence fails the
            // cast.
            set => SetPlayers((List<EpicBattlePlayerData>) value);
        }

        public void SpawnPlayers()
        {
            // Tickets are checked before each spawn. With 2 tickets and 3 waiting players, two are
            // spawned and the third keeps AwaitingSpawn set.
            foreach (var data in AssignedPlayers.Where(data => data.AwaitingSpawn))
            {
                if(Tickets==0) break;
                data.AwaitingSpawn = false;
                
                BelroTo.Game.PlayerSpawnQueue.Spawn(data, SpawnPosition.Position);
                Tickets--;
            }
            
            if (Tickets == 0)
            {
                //Company has no spawns left, so starting spawning all other companies
                BelroTo.EpicBattle.ServerController.DefineMaxPlayersForTeam(SpawnPosition.Team);

                if (SpawnPosition.Companies.All(company => company.Tickets == 0))
                {
                    SpawnPosition.Active = false;
                }

                // The loop runs backwards because assigning data.Company goes through the Company
                // setter, which removes the player from this list. The target is the team company
                // with the most free slots. This company now has MaxPlayers 0, so it can never be
                // picked. If no company has room, Company becomes null.
                for (int i = _assignedPlayers.Count - 1; i >= 0; i--)
                {
                    var data = _assignedPlayers[i];
                    if (!data.IsAlive() &&!data.InSpawnQueue)
                    {
                        data.AwaitingSpawn = false;
                        data.Company = SpawnPosition.Team.Companies.Where(company => (company.MaxPlayers - company.PlayersCount) > 0)
                            .OrderByDescending(company => company.MaxPlayers - company.PlayersCount).FirstOrDefault();
                    }
                }
                
            }
        }
        
        public void NetmsgPut(Message message)
        {
            // Id and Tickets each take 8 bits. FromNetmsg must read the fields in this same order.
            message.PutInt(Id, 8, 0);
            message.PutInt(Tickets, 8, 0);
            _playersNetworkElement.MessagePut(message, _assignedPlayersIds);
        }
        
        public void FromNetmsg(Message message, Sdk.Internals.Network.Player sender)
        {
            Id = message.TakeInt(8, 0);
            Tickets = message.TakeInt(8, 0);
            _playersNetworkElement.MessageGet(message, sender);
            _assignedPlayersIds = _playersNetworkElement.Value;
            // Every id must belong to a player known locally; otherwise First throws
            // InvalidOperationException.
            _assignedPlayers = _assignedPlayersIds.Select(i => (EpicBattlePlayerData)BelroTo.Game.Players.First(data => data.Id == i)).ToList();

            for (int i = 0; i < _assignedPlayers.Count; i++)
            {
                _assignedPlayers[i].Company = this;
            }
            
            // Gear is not transmitted, so received companies always start with an empty gear list.
            Gear = new List<AbstractItemBlueprint>();
        }
    }
}
