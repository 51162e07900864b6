/*
 * Per-player raid data. It extends the battlegrounds player data with a raid stats object, built
 * in both constructors with ForceSendJoin(true), and GetStats returns that object.
 */
using BelroTo.Common;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    class RaidPlayerData : BattlegroundsPlayerData
    {
        public RaidBattleStatsDto Stats;

        public RaidPlayerData(Player player) : base(player)
        {
            Stats = new RaidBattleStatsDto();

            Stats.ForceSendJoin(true);
        }

        public RaidPlayerData() : base()
        {
            Stats = new RaidBattleStatsDto();

            Stats.ForceSendJoin(true);
        }

        public override AbstractBattleStatsDto GetStats()
        {
            return Stats;
        }
    }
}
