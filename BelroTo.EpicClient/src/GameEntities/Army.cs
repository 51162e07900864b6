/*
 * Wraps an army record for the hex map, looking it up again by SourceId on every SourceData read;
 * Data casts that result to ArmyDto.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Common.Master.Dto.EpicNew;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GameEntities
{
    using static Unit;
    internal class Army : Unit
    {
        public ArmyDto Data => (ArmyDto) SourceData;

        public Army(ArmyDto data, EpicTerrainHexMap terrainHexMap) : base(data, terrainHexMap) { }

        public override IMapEntity SourceData => TheEpic.Entity<ArmyDto>(SourceId);

        /// <summary>
        /// These static meshes load once, when the type initializes, and every army shares them.
        /// </summary>
        public static Mesh _lightMesh = AssetsHelper.Mesh("/mod/icons/units/icon_rook");
        public static Mesh _mediumMesh = AssetsHelper.Mesh("/mod/icons/units/icon_berserker");
        public static Mesh _heavyMesh = AssetsHelper.Mesh("/mod/icons/units/icon_knight");
    }
}
