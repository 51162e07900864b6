/*
 * Wraps a peasant unit record, fetching it by SourceId on every SourceData read; Data casts the
 * fetched record to PeasantDto.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Common.Master.Dto.EpicNew;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GameEntities
{
    using static Unit;

    internal class Peasant : Unit
    {
        public PeasantDto Data => (PeasantDto) SourceData;

        public Peasant(PeasantDto data, EpicTerrainHexMap terrainHexMap) : base(data, terrainHexMap) { }

        public override IMapEntity SourceData => TheEpic.Entity<PeasantDto>(SourceId);

        /// <summary>
        /// Both meshes load once, when the type initializes, and all peasants share them.
        /// </summary>
        public static Mesh _peasantMesh = AssetsHelper.Mesh("/mod/icons/units/icon_peasants");
        public static Mesh _ringMesh = AssetsHelper.Mesh("/mod/icons/units/peasant_ring");
    }
}
