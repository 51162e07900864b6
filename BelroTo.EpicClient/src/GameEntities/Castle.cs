/*
 * Wraps a castle record on the hex map, looking it up by SourceId on each SourceData read and
 * exposing the castle's area.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Common.Master.Dto.EpicNew;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GameEntities
{
    using static Battle;

    internal class Castle : MapEntity
    {
        public CastleDto Data => (CastleDto) SourceData;
        /// <summary>
        /// Each read of Area repeats the SourceData lookup and the cast done by Data.
        /// </summary>
        public AreaDto Area => Data.Area;
        public Castle(CastleDto data, EpicTerrainHexMap terrainHexMap) : base(data, terrainHexMap) { }

        public override IMapEntity SourceData => TheEpic.Entity<CastleDto>(SourceId);

        /// <summary>
        /// These static meshes load once, when the type initializes, and all castles share them.
        /// </summary>
        private static Mesh _camp = AssetsHelper.Mesh("/mod/icons/settlements/icon_camp.1");
        private static Mesh _village = AssetsHelper.Mesh("/mod/icons/settlements/icon_village.1");
        private static Mesh _city = AssetsHelper.Mesh("/mod/icons/settlements/icon_city.1");

        public static Mesh _town = AssetsHelper.Mesh("/mod/icons/settlements/icon_town.1");
    }
}
