/*
 * Raid team that tracks a troop budget from peak player counts and per-player rates. On a
 * dedicated server the remaining and died counts are derived from a spawned counter; clients store
 * the remaining value assigned to them.
 */
using System;
using System.Linq;
using BelroTo.Sdk.Internals;
namespace BelroTo.Mod
{
	public class RaidTeam : Team
	{
		public float TroopsPerAttackPlayer { get; set; }

		public float TroopsPerDefendPlayer { get; set; }

		public RaidTeam(int id, string name, bool active) : base(id, name, active)
		{
		}

		public int TotalTroops
		{
			get
			{
				// Each product is truncated separately: 7 attackers × 1.5 = 10.5 gives 10, plus 4
				// defenders × 2.5 = 10, for 20.
				return (int)(BelroTo.Raid.PeakAttackers * this.TroopsPerAttackPlayer) + (int)(BelroTo.Raid.PeakDefenders * this.TroopsPerDefendPlayer);
			}
		}

		public int TroopsRemainingForSpawn
		{
			get
			{
				// Server derives the value; clients return whatever was last assigned.
				if (Game.IsDedicatedServer)
				{
					return (this.TotalTroops - this._troopsSpawned);
				}
				return this._troopsRemainingForSpawnClient;
			}
			set
			{
				if (Game.IsDedicatedServer)
				{
					throw new Exception("TroopsRemainingForSpawn must be a function of player count on server");
				}
				this._troopsRemainingForSpawnClient = value;
			}
		}

		public int TroopsDied
		{
			get
			{
				if (Game.IsDedicatedServer)
				{
					// Spawned troops minus living members; clients throw instead.
					return this._troopsSpawned - Players.Count(p => (p != null) && (p.IsAlive()));
				}
				throw new Exception("TroopsDied is server only");
			}
		}


		private int _troopsRemainingForSpawnClient;
		private int _troopsSpawned;

		public void SpawnTroop()
		{
			// On the server each call lowers TroopsRemainingForSpawn by one.
			this._troopsSpawned += 1;
		}

		public int VictoryPoints { get; set; }

		/// <summary>
		/// Any id other than the attacker base id maps to the attackers' team.
		/// </summary>
		public RaidTeam OppositeTeam { get { return (RaidTeam)(this.Id == RaidGamemode.ATTACKER_BASE_ID ? BelroTo.Raid.Teams[RaidGamemode.DEFENDERS_BASE_ID] : BelroTo.Raid.Teams[RaidGamemode.ATTACKER_BASE_ID]); } }

	}


}
