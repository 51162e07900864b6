/*
 * Exposes the host's player list to foreach; every enumeration gets a fresh enumerator starting
 * before the first player.
 */
using System.Collections;
using System.Collections.Generic;

namespace BelroTo.Sdk.Internals.Network
{
	public class PlayerEnumerable : IEnumerable<Player>
	{
		public IEnumerator<Player> GetEnumerator()
		{
			return new PlayerEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
