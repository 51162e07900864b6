/*
 * On a server, checks one player per battle frame, walking the player list in a loop, and kicks an
 * initialized player whose LastActive lags Engine.Time by more than AfkAllowedTime, unless
 * CanBeKicked returns false. Off a server, Update is never registered.
 */
using System;
using System.Collections.Generic;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
	internal class AfkKicker
	{
		const double AfkAllowedTime = 600;

		IEnumerator<Player> _enumerator;

		public Func<PlayerData, bool> CanBeKicked;

		public AfkKicker()
		{
			if (Network.IsServer)
			{
				_enumerator = Network.Players.GetEnumerator();
				BattleEvent.BattleFrameStarted(Update, true);
			}
		}

		void Update(float time)
		{
			//loop through each player
			if (!_enumerator.MoveNext())
			{
				// Past the last player, the walk restarts and this frame checks nobody.
				_enumerator = Network.Players.GetEnumerator();
				return;
			}

			//get player's last active time
			var playData = _enumerator.Current.Get<PlayerData>();
			if (playData == null || !playData.Initialized)
				return;

			if (Engine.Time - playData.LastActive > AfkAllowedTime)
			{
				if (CanBeKicked == null || CanBeKicked(playData))
				{
					playData.Player.Kick("You were kicked for being afk");
				}

			}
		}
	}
}
