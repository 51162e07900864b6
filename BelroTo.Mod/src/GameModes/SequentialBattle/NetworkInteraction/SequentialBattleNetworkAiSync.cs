/*
 * Defines the two client-only network messages that mirror server-side AI bots: one registers a
 * bot with its team, name and score, and the other ties an already registered bot to the world
 * agent it now controls. The two messages depend on order, because the spawn message looks the bot
 * up by Id in the shared player list that the add message fills. Constructing the outer class
 * stores fresh handler instances in its static properties, and other code reads them from there.
 */
using System;
using System.Linq;
using BelroTo.Mod.GameModes.SequentialBattle;
using BelroTo.Mod.GameModes.SequentialBattle.Server;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.SequentialBattle.NetworkInteraction
{
    internal class SequentialBattleNetworkAiSync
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
                // Bit widths limit the ranges: Id uses a full 32 bits, while team uses 2 bits,
                // which covers the team indices 0 to 3 that SequentialBattle creates.
                _id = new IntNetworkElementBits(this, 32);
                _name = new StringNetworkElement(this);
                _teamId = new IntNetworkElementBits(this, 2);
                // Unlike deaths, kills gets an extra -1000 argument. AgentHit lowers kills on a
                // team kill, so this value can go below zero.
                _kills = new IntNetworkElementBits(this, 14, -1000);
                _deaths = new IntNetworkElementBits(this, 14);
            }

            public override string Name => "BotAdded";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // Bots are created by the server, so receiving this anywhere but on a client is
                // treated as an error.
                if (connection != NetmsgConnection.Client)
                {
                    throw new SystemException("Must be client");
                }


                // GetTeam indexes the Teams array directly, so the team id must be a valid slot.
                var bot = new SequentialBattleBot(BelroTo.SequentialBattle.GetTeam(_teamId.Value))
                {
                    Id = _id.Value,
                    Name = _name.Value,
                    Kills = _kills.Value,
                    Deaths = _deaths.Value
                };

                BelroTo.SequentialBattle.Players.Add(bot);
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

            public override string Name => "BotSpawned";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                {
                    throw new SystemException("Must be client");
                }
                // Spawn messages that arrive before the client has finished initializing are
                // dropped, not queued.
                if (!BelroTo.SequentialBattle.Client.Initialized)
                {
                    return;
                }
                // First throws if no player with this Id exists, so the matching BotAdded message
                // has to be received beforehand.
                var player = (SequentialBattleBot) BelroTo.SequentialBattle.Players
                    .First(data => data.Id == _botId.Value);
                var agent = World.GetAgentById(_agentId.Value);
                // The link is stored both ways, from the agent to the bot's data and from the bot
                // to its agent.
                agent.Get<HumanAgentData>().PlayerData = player;
                player.Agent = agent;
            }
        }

        public static AbstractNetmsgAction BotAddedMessage { get; private set; }
        public static AbstractNetmsgAction BotSpawnedMessage { get; private set; }

        /// <summary>
        /// Every instance replaces the static handlers, so the latest one built is the one that is
        /// used.
        /// </summary>
        public SequentialBattleNetworkAiSync()
        {
            BotAddedMessage = new BotAddedNetworkAction();
            BotSpawnedMessage = new BotSpawnedNetworkAction();
        }
    }
}
