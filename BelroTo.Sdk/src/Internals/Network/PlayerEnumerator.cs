/*
 * Walks players by letting the host advance a numeric id in place, then looking each player up by
 * that id.
 */
using System.Collections;
using System.Collections.Generic;

namespace BelroTo.Sdk.Internals.Network
{
	public class PlayerEnumerator : IEnumerator<Player>
	{
		/// <summary>
		/// -1 marks the position before the first player; Reset returns here.
		/// </summary>
		private int _id = -1;

		public void Dispose()
		{
		}

		public void Reset()
		{
			_id = -1;
		}

		public bool MoveNext()
		{
			return Network.INTL_IteratePlayer(ref _id);
		}

		public Player Current
		{
			get { return Network.GetPlayerById(_id); }
		}

		object IEnumerator.Current
		{
			get { return Current; }
		}
	}
}
