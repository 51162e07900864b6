/*
 * Brings a player who connects to the server up to date with the sequential battle. On connect,
 * the player is given a team, then sent the team names, the time remaining, the camera spawn and
 * the current battle phase. After that come the spawnpoints and the state of every capturable
 * point. The battle state is read from the shared SequentialBattle state object captured when this
 * class is created.
 */
using System;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Mod.GameModes.SequentialBattle.Client;
using static BelroTo.Mod.GameModes.SequentialBattle.Controllers.SequentialControllers;
using BelroTo.Mod.GameModes.SequentialBattle.NetworkInteraction;

namespace BelroTo.Mod.GameModes.SequentialBattle.Server
{
    class SequentialBattlePlayerInitializerServer
    {
        private readonly SequentialBattleState _state;

        public SequentialBattlePlayerInitializerServer()
        {
            _state = BelroTo.SequentialBattle.State;
            // Registers the disconnect handler when this class is created. The handler currently
            // does nothing.
            BattleEvent.NetworkPlayerDisconnected(OnPlayerDisconnected, true);
        }

        /// <summary>
        /// The team is chosen before the welcome message is sent, so the player already has a team
        /// before any state arrives. TimeJoined is stamped last, with engine time.
        /// </summary>
        public void OnPlayerConnected(Player player)
        {
            var playerData = player.Get<BattlegroundsPlayerData>();
            BattlegroundsTeamBalancer.SelectTeamForPlayer(playerData, BelroTo.Game.ForceSquadAffinity());
            SendSequentialBattleWelcomeMessage(player);
            BelroTo.Game.BattlegroundsServerController.CheckPendingLowPlayerNotification(player, true, true);

            //send spawnpoints
            Spawnpoints.SendInfoToNewPlayer(player);
            //send capturablePoints states
            var points = BelroTo.Game.CapturablePointsManager.SequentialBattlePoints.Select(p => p.ToClietnInfo()).ToList();
            SequentialBattleNetworkCapurablePoints.AddCapturablePoints.SendToClient(player, points);

            playerData.TimeJoined = Engine.Time;
        }

        private void SendSequentialBattleWelcomeMessage(Player player)
        {
            var attackerTeam = BelroTo.SequentialBattle.GetTeam(1);
            var defenderTeam = BelroTo.SequentialBattle.GetTeam(2);
            // Remaining time is clamped to 0 once the battle end has passed and is truncated to
            // whole seconds.
            var timeRemaining = (int)(_state.BattleEnds > Engine.Time ? (_state.BattleEnds - Engine.Time) : 0);
            SequentialBattleNetworkPlayerInitialization.WelcomeMessage.SendToClient(player, attackerTeam.Name, defenderTeam.Name, timeRemaining, _state.FreeCameraSpawn);
            SendInitialBattleStateToPlayer(player);
        }

        private void OnPlayerDisconnected(Player player)
        {

        }

        private void SendInitialBattleStateToPlayer(Player player)
        {
            // Each battle phase sends a different message. NotStarted includes the seconds until
            // BattleStarts, and any status outside the three known ones throws.
            switch (_state.BattleStatus)
            {
                case SequentialBattleStatus.NotStarted:
                    var nextMatchIn = (int)(_state.BattleStarts - Engine.Time);
                    SequentialBattleState.BattleNotStartedMessage.SendToClient(player, nextMatchIn);
                    break;
                case SequentialBattleStatus.Started:
                    SequentialBattleState.BattleStartedMessage.SendToClient(player);
                    break;
                case SequentialBattleStatus.Finished:
                    // Winner id 0 is sent when there is no winner team, matching the id of the
                    // "unassigned" team.
                    SequentialBattleState.BattleFinishedMessage.SendToClient(player, _state.WinnerTeam != null ? _state.WinnerTeam.Id : 0);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
