/*
 * Both messages go from the server to clients only; receiving either on any other connection
 * throws. Building ConquestBattleNetworkAiSync replaces the two static actions with new instances,
 * so senders should read BotAddedMessage and BotSpawnedMessage after it is built. The client keeps
 * its bots in Client.Players, where BotAdded appends them and BotSpawned finds them by id.
 */
using System;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    /// <summary>
    /// Tells the clients about the server's bots: BotAdded(id, name, team, kills, deaths) makes
    /// the client's copy of a bot, BotSpawned(bot id, agent id) links it to its agent. Built like
    /// SequentialBattleNetworkAiSync.
    /// </summary>
    internal class ConquestBattleNetworkAiSync
    {
        private class BotAddedNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _deaths;
            private readonly IntNetworkElementBits _id;
            private readonly IntNetworkElementBits _kills;
            private readonly StringNetworkElement _name;
            private readonly IntNetworkElementBits _teamId;

            public BotAddedNetworkAction()
            {
                _id = new IntNetworkElementBits(this, 32);
                _name = new StringNetworkElement(this);
                // Two bits carry the team id; the ids in use are 0 for unassigned and 1 and 2 for
                // the fighting teams.
                _teamId = new IntNetworkElementBits(this, 2);
                _kills = new IntNetworkElementBits(this, 14, -1000);
                _deaths = new IntNetworkElementBits(this, 14);
            }

            public override string Name => "ConquestBotAdded";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                {
                    throw new SystemException("Must be client");
                }

                // GetTeam throws when the id is outside Teams and yields null when that slot is
                // not a ConquestBattleTeam, so the bot can be built with a null team.
                var bot = new ConquestBattleBot(BelroTo.ConquestBattle.GetTeam(_teamId.Value))
                {
                    Id = _id.Value,
                    Name = _name.Value,
                    Kills = _kills.Value,
                    Deaths = _deaths.Value
                };

                // Unlike BotSpawned, this does not wait for Client.Initialized, but Client must
                // already exist, which Battle_Started ensures only on a connected client. A bot is
                // appended each time the message arrives, and BotSpawned's lookup takes the first
                // bot with a matching id.
                BelroTo.ConquestBattle.Client.Players.Add(bot);
            }
        }

        private class BotSpawnedNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _agentId;
            private readonly IntNetworkElementBits _botId;

            public BotSpawnedNetworkAction()
            {
                _botId = new IntNetworkElementBits(this, 32);
                _agentId = new IntNetworkElementBits(this, 32);
            }

            public override string Name => "ConquestBotSpawned";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                {
                    throw new SystemException("Must be client");
                }
                // Spawns before the client is ready, or of bots it does not know, are dropped.
                if (!BelroTo.ConquestBattle.Client.Initialized)
                {
                    return;
                }
                var bot = BelroTo.ConquestBattle.Client.Players.OfType<ConquestBattleBot>()
                    .FirstOrDefault(data => data.Id == _botId.Value);
                if (bot == null)
                {
                    return;
                }
                var agent = World.GetAgentById(_agentId.Value);
                // The link is set both ways: the agent's HumanAgentData points to the bot as its
                // player data, and the bot points to its agent, so code starting from either side
                // finds the other.
                agent.Get<HumanAgentData>().PlayerData = bot;
                bot.BotAgent = agent;
            }
        }

        public static AbstractNetmsgAction BotAddedMessage { get; private set; }
        public static AbstractNetmsgAction BotSpawnedMessage { get; private set; }

        public ConquestBattleNetworkAiSync()
        {
            // Each construction replaces the shared instances; earlier ones are no longer
            // reachable through these properties.
            BotAddedMessage = new BotAddedNetworkAction();
            BotSpawnedMessage = new BotSpawnedNetworkAction();
        }
    }
}
