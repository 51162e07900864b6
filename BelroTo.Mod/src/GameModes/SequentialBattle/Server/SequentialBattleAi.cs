/*
 * Creates the bots once and then drives their AI every tick. SetBotsCount has to be called before
 * the first Update, because the counts are read only when the bots are spawned. After that, the
 * initialized flag stops Update from spawning them again.
 */
using System.Collections.Generic;
using BelroTo.Mod.GameModes.SequentialBattle.NetworkInteraction;
using BelroTo.Sdk.Internals;
 

namespace BelroTo.Mod.GameModes.SequentialBattle.Server
{
    class SequentialBattleAi
    {
        public readonly List<SequentialBattleBot> Bots = new List<SequentialBattleBot>();
        private int _firstTeamBotsCount;
        private bool _initialized;
        private int _secondTeamBotsCount;

        public void SetBotsCount(int firstTeam, int secondTeam)
        {
            _firstTeamBotsCount = firstTeam;
            _secondTeamBotsCount = secondTeam;
        }

        /// <summary>
        /// Team 1 bots are created first, then team 2 bots. Only after both loops does every bot
        /// get a player-data id and get announced to clients, so each message carries its final id,
        /// name and team.
        /// </summary>
        public void SpawnBots()
        {
            for (var i = 0; i < _firstTeamBotsCount; i++)
            {
                Bots.Add(new SequentialBattleBot(BelroTo.SequentialBattle.GetTeam(1)));
            }

            for (var i = 0; i < _secondTeamBotsCount; i++)
            {
                Bots.Add(new SequentialBattleBot(BelroTo.SequentialBattle.GetTeam(2)));
            }

            foreach (var bot in Bots)
            {
                bot.Id = BelroTo.Game.PlayersEventsManager.GenerateNextPlayerDataId();
                SequentialBattleNetworkAiSync.BotAddedMessage.SendToInitializedClientsExcludeServer(bot.Id,
                    bot.Name, bot.Team.Id, 0, 0);
            }
        }

        /// <summary>
        /// On the first call it spawns the bots, then forwards the elapsed time to each bot's AI in
        /// list order.
        /// </summary>
        public void Update(float time)
        {
            if (!_initialized)
            {
                SpawnBots();
                _initialized = true;
            }

            foreach (var bot in Bots)
            {
                bot.UpdateAi(time);
            }
        }
    }
}
