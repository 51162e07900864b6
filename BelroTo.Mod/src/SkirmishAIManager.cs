/*
 * On its first frame, this creates BotNumber SkirmishBots with teams alternating 1 and 2, and it
 * respawns them through the skirmish round when asked. These bots are kept in _bots, apart from
 * the base Bots list, so base.Update does not tick them.
 */
using System.Collections.Generic;

namespace BelroTo.Mod {

    internal class SkirmishAIManager : AbstractAiManager {

        private readonly List<SkirmishBot> _bots = new List<SkirmishBot>();

        private const int BotNumber = 0;

        private bool _initialized;

        public SkirmishAIManager() {

        }

        private void Init() {
            
            _initialized = true;
            for (var i = 0; i < BotNumber; i++) {
                var bot = new SkirmishBot();
                bot.CreatePlayerData<SkirmishPlayerData>(BelroTo.Skirmish.GetTeam(i % 2 + 1), null, null, null);
                _bots.Add(bot);
            }
        }

        public void SpawnAllWaitingBots() {
            // Before the first frame has run Init, there are no bots and the call returns.
            if (!_initialized)
                return;
            for (var i = 0; i < _bots.Count; i++) {
                BelroTo.Skirmish.Server.Round.TryRespawnPlayer(_bots[i].PlayerData);
            }
        }

        protected override void Update(float time) {
            base.Update(time);

            if (!_initialized)
                Init();
        }

    }

}
