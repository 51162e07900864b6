/*
 * Carries bot data from the server to clients with two network actions. BotAdded puts a bot's
 * player data into the arena's player list, and BotSpawned later links that data to the bot's
 * agent, so for any bot id the added message must be handled first. Both actions accept only
 * messages that arrive on a client connection.
 */
using System;
using System.Linq;
using BelroTo.Sdk.Internals;
using Network = BelroTo.Sdk.Internals.Network.Network;
using Player = BelroTo.Sdk.Internals.Network.Player;

namespace BelroTo.Mod
{
    public class ArenaNetworkAiSync
    {
        /// <summary>
        /// These are static, so each new ArenaNetworkAiSync replaces the actions that other code
        /// reaches through them.
        /// </summary>
        public static AbstractNetmsgAction BotAddedMessage { get; private set; }
        public static AbstractNetmsgAction BotSpawnedMessage { get; private set; }

        public ArenaNetworkAiSync()
        {
            BotAddedMessage = new BotAddedNetworkAction();
            BotSpawnedMessage = new BotSpawnedNetworkAction();
        }

        private class BotAddedNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _deaths;
            private readonly IntNetworkElementBits _id;
            private readonly IntNetworkElementBits _kills;
            private readonly StringNetworkElement _name;
            private readonly IntNetworkElementBits _teamId;
            private readonly IntNetworkElementBits _weaponType;
            private readonly IntNetworkElementBits _gameType;
            private readonly IntNetworkElementBits _difficulty;

            /// <summary>
            /// constructor for server and client sides
            /// </summary>
            public BotAddedNetworkAction()
            {
                _id = new IntNetworkElementBits( this, 32, 0 );
                _name = new StringNetworkElement( this );
                // Two bits hold four values, which is enough for the team ids 0 to 2.
                _teamId = new IntNetworkElementBits( this, 2, 0 );
                _kills = new IntNetworkElementBits( this, 14, -1000 );
                _deaths = new IntNetworkElementBits( this, 14, 0 );
                _weaponType = new IntNetworkElementBits( this, 14, 0 );
                _difficulty = new IntNetworkElementBits( this, 14, 0 );
            }

            public override string Name
            {
                get { return "ArenaBotAdded"; }
            }

            public override void OnMessageReceived( Player sender, NetmsgConnection connection )
            {
                if(connection != NetmsgConnection.ToClient)
                {
                    throw new SystemException( "Must be client" );
                }

                // The new player data gets id, name, kills, deaths and team, and has no agent
                // until BotSpawned links one.
                var playerData = new ArenaPlayerData();
                playerData.Id = _id.Value;
                playerData.Name = _name.Value;
                playerData.Kills = _kills.Value;
                playerData.Deaths = _deaths.Value;
                playerData.Team = My.Gamemode.GetTeamById( _teamId.Value );

                BelroTo.Arena.Players.Add( playerData );
            }
        }

        private class BotSpawnedNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _agentId;
            private readonly IntNetworkElementBits _botId;

            public BotSpawnedNetworkAction()
            {
                _botId = new IntNetworkElementBits( this, 32, 0 );
                _agentId = new IntNetworkElementBits( this, 32, 0 );
            }

            public override string Name
            {
                get { return "ArenaBotSpawned"; }
            }

            public override void OnMessageReceived( Player sender, NetmsgConnection connection )
            {
                // Ensure the message is sent to the client.
                if(connection != NetmsgConnection.ToClient)
                {
                    throw new SystemException( "Must be client" );
                }

                // First throws when no player has this id, so a spawn message that arrives before
                // its BotAdded fails here. The as-cast gives null for data that is not
                // ArenaPlayerData.
                var data = BelroTo.Arena.Players.First( player => player.Id == _botId.Value ) as ArenaPlayerData;
                var agent = World.GetAgentById( _agentId.Value );

                // An unknown agent id gives no agent here, so there is no agent data to link.
                var humanAgentData = agent != null ? agent.Get<HumanAgentData>() : null;
                if(humanAgentData != null)
                {
                    // Links both ways, so the agent can find its player data and the data can find
                    // its agent.
                    humanAgentData.PlayerData = data;
                    data.Agent = agent;
                }
                else
                {
                    Game.Message( "Bot HumanAgentData is null?" );
                }
            }
        }
    }
}
