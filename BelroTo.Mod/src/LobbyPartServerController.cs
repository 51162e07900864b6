/*
 * Server-side watchdog that runs every battle frame. It restarts the server when its 21600 s
 * lifetime ends, warning clients 30 s before. It also restarts after 300 s of accumulated time
 * with no player besides the server player. While CanRestartServer is false, both restarts are
 * held off.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System.Linq;

namespace BelroTo.Mod
{
	/// <summary>
	/// Restarts lobby if no player after 5 minutes
	/// </summary>
	public class LobbyPartServerController
	{
		private const float ServerLifetime = 21600f;
		private const float ALERT_TIME = 30f;
		private float ServerStartTime;
		private float ServerEndTime;

		private float ZeroPlayersTime;
		private const float MaxZeroPlayersTime = 300f;

		public bool HasWarnedPlayers;

		public bool CanRestartServer = true;

		private float GraceTime = 10f;

		public LobbyPartServerController()
		{
			ServerStartTime = (float)World.Time;
			ServerEndTime = ServerStartTime + ServerLifetime;
			BattleEvent.BattleFrameStarted(CheckForServerRestart, true);
		}

		private void CheckForServerRestart(float time)
		{
			if (CanRestartServer)
			{
				if (!HasWarnedPlayers && ServerEndTime - World.Time < ALERT_TIME)
				{
					LobbyPartNetworkMessages.ServerResetting.SendToInitializedClientsExcludeServer();
					// The flag stays set, so clients are warned only once, even if the end time is
					// pushed back later.
					HasWarnedPlayers = true;
				}

				if (ServerEndTime <= World.Time)
				{
					BelroTo.Game.BattlegroundsServerController.RestartServer(0, false);
					ZeroPlayersTime = 0f;
				}
				else if (Network.Players.Where(p => p != Network.ServerPlayer).Count() == 0)
				{
					// Each frame adds at most 0.1 s, so one long hitch cannot jump the counter
					// forward. Any frame with a player present resets it.
					ZeroPlayersTime += Mathf.Min(time, .1f);
					if (ZeroPlayersTime >= MaxZeroPlayersTime)
					{
						Game.Message($"Zero players on Lobby,Waves or Arena for {MaxZeroPlayersTime} seconds, so ending server session, will wait for new connections ...");
						BelroTo.Game.BattlegroundsServerController.RestartServer(0, true);
						ZeroPlayersTime = 0f;
					}
				}
				else
				{
					ZeroPlayersTime = 0f;
				}
			}
			else
			{
				// While restarts are held off, the end time stays at least 10 s ahead. Re-enabling
				// therefore never restarts the server at once.
				ServerEndTime = Mathf.Max(ServerEndTime, (float)World.Time + GraceTime);
				ZeroPlayersTime = 0f;
			}
		}
	}
}
