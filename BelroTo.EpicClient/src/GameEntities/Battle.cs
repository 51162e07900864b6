/*
 * Wraps a battle record on the hex map; SourceData looks the record up again by SourceId on every
 * read, and Data casts that result to BattleDto.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Common.Master.Dto.EpicNew;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GameEntities
{
    internal class Battle : MapEntity
    {
        public BattleDto Data => (BattleDto) SourceData;
        public Battle(BattleDto data, EpicTerrainHexMap terrainHexMap) : base(data, terrainHexMap) { }

        public override IMapEntity SourceData => TheEpic.Entity<BattleDto>(SourceId);

        public static Mesh _battle = AssetsHelper.Mesh("/mod/icons/icon_combat.1");
    }
}
