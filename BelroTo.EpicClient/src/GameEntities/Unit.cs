/*
 * Base class for Army and Peasant that exposes a unit's movement order through the IUnitEntity
 * interface.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Common.Master.Dto.EpicNew;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GameEntities
{
    internal abstract class Unit : MapEntity
    {
        /// <summary>
        /// The as cast yields null when SourceData is not an IUnitEntity, and reading MovementOrder
        /// then throws.
        /// </summary>
        public IUnitEntity UnitData => SourceData as IUnitEntity;
        public MovementOrderDto MovementOrder => UnitData.MovementOrder;

        public Unit(IMapEntity data, EpicTerrainHexMap terrainHexMap) : base(data, terrainHexMap) { }
    }
}
