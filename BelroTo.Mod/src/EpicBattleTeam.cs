/*
 * A team holding its spawn positions, its companies and the kingdom id that players are matched
 * to. CalculateSpawnsLeft, which throws on clients, sums company tickets over active positions
 * only. Example: two active positions whose companies hold 3 and 4, and 5 tickets give 12, and an
 * inactive position adds nothing.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    class EpicBattleTeam : Team
    {
        public List<EpicBattleSpawnPosition> SpawnPositions = new List<EpicBattleSpawnPosition>();
        public List<EpicBattleCompany> Companies = new List<EpicBattleCompany>();

        public EpicBattleTeam(int id, string name, bool active) : base(id, name, active)
        {
        }

        public long KingdomId { get; set; }
        public int SpawnsLeft { get; set; }

        public void CalculateSpawnsLeft()
        {
            if(Network.IsClient) throw new System.Exception("server-only method");
            
            SpawnsLeft =
                SpawnPositions
                    .Where(position => position.Active)
                    .Sum(position => position.Companies.Sum(company => company.Tickets));
        }
    }
}
