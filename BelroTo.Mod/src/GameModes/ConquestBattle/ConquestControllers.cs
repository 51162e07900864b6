/*
 * The constructor stores the new instance in a static field and builds one controller of each
 * kind; the static getters read that field. Before any instance exists, reading a getter throws a
 * NullReferenceException.
 */
using BelroTo.Mod.GameModes.ConquestBattle;

namespace BelroTo.Mod
{
    /// <summary>
    /// Holds the battle's controllers, reached through the static getters; built like
    /// SequentialControllers, so the latest instance is the one they return.
    /// </summary>
    internal class ConquestControllers
    {
        /// <summary>
        /// Replaced by each new ConquestControllers, which swaps every controller the getters
        /// return at once.
        /// </summary>
        private static ConquestControllers _self;

        private readonly ConquestSpawnPointsController _spawnpoints;
        private readonly ConquestSquadController _squads;
        private readonly ConquestReinforcementPointsController _reinforcementPoints;
        private readonly ConquestVictoryPointsController _victoryPoints;

        public ConquestControllers()
        {
            _self = this;
            _spawnpoints = new ConquestSpawnPointsController();
            _squads = new ConquestSquadController();
            _reinforcementPoints = new ConquestReinforcementPointsController();
            _victoryPoints = new ConquestVictoryPointsController();
        }

        public static ConquestSpawnPointsController Spawnpoints => _self._spawnpoints;

        public static ConquestSquadController Squads => _self._squads;

        public static ConquestReinforcementPointsController ReinforcementPoints => _self._reinforcementPoints;

        public static ConquestVictoryPointsController VictoryPoints => _self._victoryPoints;
    }
}
