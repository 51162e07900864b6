/*
 * Keeps every bot of both teams and drives them each frame. SetBotsCount only stores the two
 * counts. The first Update creates the bots, gives each a fresh player data id and announces it to
 * clients. Every Update after that advances each bot's AI. The counts must be set before the first
 * Update, because they are read only once.
 */
using System.Collections.Generic;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class ConquestBattleAi
    {
        public readonly List<ConquestBattleBot> Bots = new List<ConquestBattleBot>();
        private int _firstTeamBotsCount;
        private bool _initialized = false;
        private int _secondTeamBotsCount;

        public void SetBotsCount(int firstTeam, int secondTeam)
        {
            _firstTeamBotsCount = firstTeam;
            _secondTeamBotsCount = secondTeam;
        }

        public void SpawnBots()
        {
            for (int i = 0; i < _firstTeamBotsCount; i++)
                Bots.Add(new ConquestBattleBot(BelroTo.ConquestBattle.GetTeam(1)));
            for (int i = 0; i < _secondTeamBotsCount; i++)
                Bots.Add(new ConquestBattleBot(BelroTo.ConquestBattle.GetTeam(2)));
            // This walks the whole list, so calling SpawnBots twice would give the earlier bots
            // new ids and announce them again. Update runs it only once.
            foreach (ConquestBattleBot bot in Bots)
            {
                bot.Id = BelroTo.Game.PlayersEventsManager.GenerateNextPlayerDataId();
                ConquestBattleNetworkAiSync.BotAddedMessage.SendToInitializedClientsExcludeServer(bot.Id,
                    bot.Name,
                    bot.Team.Id,
                    0,
                    0);
            }
        }

        public void Update(float time)
        {
            if (!_initialized)
            {
                SpawnBots();
                // Set after spawning, so later frames only update the bots already in the list.
                _initialized = true;
            }

            foreach (ConquestBattleBot bot in Bots)
            {
                bot.UpdateAi(time);
            }
        }
    }
}
