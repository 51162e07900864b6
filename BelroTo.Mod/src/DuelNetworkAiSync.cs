/*
 * Mirrors bots on clients in two steps. BotAdded creates a player record for a bot and adds it to
 * the shared player list. BotSpawned then finds that record by id and links it with the bot's
 * agent. BotSpawned depends on BotAdded having arrived first for the same bot id. Creating a
 * DuelNetworkAiSync replaces both static action instances.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System.Linq;

namespace BelroTo.Mod
{
    public class DuelNetworkAiSync
    {
        public static AbstractNetmsgAction BotAddedMessage { get; private set; }

        public static AbstractNetmsgAction BotSpawnedMessage { get; private set; }

        public DuelNetworkAiSync()
        {
            BotAddedMessage = new BotAddedNetworkAction();
            BotSpawnedMessage = new BotSpawnedNetworkAction();
        }

        /// <summary>
        /// Carries a bot's identity, score and team, so clients can list it alongside players.
        /// </summary>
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

            public BotAddedNetworkAction()
            {
                // The id uses 32 bits, the same width BotSpawned uses for the bot id it searches
                // by. The team id gets only 2 bits, which allows four values.
                _id = new IntNetworkElementBits(this, 32);
                _name = new StringNetworkElement(this);
                _teamId = new IntNetworkElementBits(this, 2);
                _kills = new IntNetworkElementBits(this, 14, -1000);
                _deaths = new IntNetworkElementBits(this, 14);
                _weaponType = new IntNetworkElementBits(this, 14);
                _gameType = new IntNetworkElementBits(this, 14);
                _difficulty = new IntNetworkElementBits(this, 14);
            }

            public override string Name => "BotAdded";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // Bot records are built only on clients; receiving this on the server throws.
                if (connection == NetmsgConnection.Server)
                {
                    throw new System.SystemException("Must be client");
                }

                // Weapon type and difficulty are sent but not read here. The game type is cast to
                // the minigame enum, and the record is created with no owning player object.
                DuelPlayerData.MiniGameType type = (DuelPlayerData.MiniGameType)_gameType.Value;
                DuelPlayerData data = new DuelPlayerData(null)
                {
                    Id = _id.Value,
                    Name = _name.Value,
                    Kills = _kills.Value,
                    Deaths = _deaths.Value,
                    CurrentMiniGame = type,
                    Team = My.Gamemode.GetTeamById(_teamId.Value)
                };

                // BotSpawned later searches this shared list by id.
                BelroTo.Duel.Players.Add(data);
            }
        }

        /// <summary>
        /// Carries a bot id and the id of the agent that bot now controls.
        /// </summary>
        private class BotSpawnedNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _agentId;

            private readonly IntNetworkElementBits _botId;

            public BotSpawnedNetworkAction()
            {
                // Both ids use 32 bits, matching the BotAdded id width.
                _botId = new IntNetworkElementBits(this, 32);
                _agentId = new IntNetworkElementBits(this, 32);
            }

            public override string Name => "BotSpawned";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Server)
                {
                    throw new System.SystemException("Must be client");
                }
                // First throws when no record has this id. The cast yields null when the match is
                // not a DuelPlayerData.
                DuelPlayerData player = BelroTo.Duel.Players.First<PlayerData>
                    (data => data.Id == _botId.Value) as DuelPlayerData;
                Agent agent = World.GetAgentById(_agentId.Value);
                HumanAgentData humanData = agent != null ? agent.Get<HumanAgentData>() : null;
                // Agent and record are linked in both directions. When the agent is unknown or has
                // no human data, only a message is shown and nothing is linked.
                if (humanData != null)
                {
                    humanData.PlayerData = player;
                    player.Agent = agent;
                }
                else
                {
                    Game.Message("Bot HumanAgentData is null?");
                }
            }
        }
    }
}
