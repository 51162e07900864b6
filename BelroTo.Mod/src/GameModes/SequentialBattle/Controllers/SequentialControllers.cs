/*
 * Creates one capturable-point controller, one spawn-point controller and one battle controller,
 * and exposes them through static properties read via _self. The constructor assigns _self before
 * building the controllers. Until one instance exists, the static properties throw
 * NullReferenceException. Each later construction replaces every controller seen through them.
 */
using BelroTo.Mod.GameModes.SequentialBattle;
using BelroTo.Mod.GameModes.SequentialBattle.SpawnPoints;
using BelroTo.Mod.Battlegrounds.Gamemodes.SequentialBattle.Controllers;

namespace BelroTo.Mod.GameModes.SequentialBattle.Controllers
{
    class SequentialControllers
    {
        private SequentialCapturablePointsController _capturablePointsController;
        private SequentialSpawnPointsController _conquestSpawnPointsController;
        private SequentialBattleController2 _sequentialBattleController;
        public static SequentialControllers _self;

        public SequentialControllers()
        {
            _self = this;
            _capturablePointsController = new SequentialCapturablePointsController();
            _conquestSpawnPointsController = new SequentialSpawnPointsController();
            _sequentialBattleController = new SequentialBattleController2();
        }

        public int GetTeamReinforcedPoints(int team_id)
        {
            // Passes the team id unchanged to the battle controller.
            return _sequentialBattleController.GetReinforcedPointsForTeam(team_id);
        }

        public static SequentialCapturablePointsController CapturablePoints
        {
            get
            {
                return _self._capturablePointsController;
            }
        }

        public static SequentialSpawnPointsController Spawnpoints
        {
            get
            {
                return _self._conquestSpawnPointsController;
            }
        }

        public static SequentialBattleController2 SequentialBattle
        {
            get
            {
                return _self._sequentialBattleController;
            }
        }
    }
}
