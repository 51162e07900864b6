/*
 * Advances the shared battle status on each Update. It forces a finish once the end time passes
 * and starts the battle once the start time passes. After the finish, it sends everyone to
 * post-battle once more than 10 time units have passed.
 */
using BelroTo.Mod.GameModes.SequentialBattle.Controllers;
using BelroTo.Mod.GameModes.SequentialBattle.NetworkInteraction;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.GameModes.SequentialBattle.Server
{
    internal class SequentialBattleStatusChecker
    {
        public double _timeOfBattleFinished;
        private readonly double _battleStarted;

        public SequentialBattleStatusChecker()
        {
            _battleStarted = World.Time;
            Game.Message("battleStarted: " + _battleStarted);
        }

        public void Update(float time)
        {
            CheckState();
        }

        private void CheckState()
        {
            // This check runs first, so even a battle still NotStarted is finished by time. The
            // status is set before EndByTime runs, and later calls take the finished branch.
            if (BelroTo.SequentialBattle.State.BattleStatus != SequentialBattleStatus.Finished &&
                BelroTo.SequentialBattle.State.BattleEnds < Sdk.Internals.World.Time)
            {
                Game.Message("Forcing battle to finish, World.Time is " + Sdk.Internals.World.Time);
                BelroTo.SequentialBattle.State.BattleStatus = SequentialBattleStatus.Finished;
                SequentialControllers.SequentialBattle.EndByTime();
            }
            else if (BelroTo.SequentialBattle.State.BattleStatus == SequentialBattleStatus.NotStarted &&
                     Sdk.Internals.World.Time > BelroTo.SequentialBattle.State.BattleStarts)
            {
                BelroTo.SequentialBattle.State.BattleStatus = SequentialBattleStatus.Started;
                SequentialBattleState.BattleStartedMessage.SendToInitializedClientsExcludeServer();
            }
            else if (BelroTo.SequentialBattle.State.BattleStatus == SequentialBattleStatus.Finished)
            {
                // A value near 0 means no finish time is stored yet, so the first call that sees
                // Finished records the time. Example: first seen at 500, post-battle starts on the
                // first call after 510.
                if (System.Math.Abs(_timeOfBattleFinished) < 0.1)
                {
                    _timeOfBattleFinished = Sdk.Internals.World.Time;
                }

                CheckFinishedBattleStatus();
            }
        }

        private void CheckFinishedBattleStatus()
        {
            if (Sdk.Internals.World.Time > _timeOfBattleFinished + 10)
            {
                BelroTo.Game.BattlegroundsServerController.GoToPostBattle(0);
            }
        }
    }
}
