/*
 * Army unit on the epic map, holding ownership and battle ids, a position, an optional movement
 * order, speed values, a troop amount and a loadout id, plus lock, defeat and deletion flags. It
 * implements the same two map and unit interfaces as PeasantDto.
 */
using BelroTo.Common.Master.Dto.Epic;

namespace BelroTo.Common.Master.Dto.EpicNew
{
    class ArmyDto : IMapEntity, IUnitEntity
    {
        public long Id { get; set; }
        public long OwnerId { get; set; }
        public long KingdomId { get; set; }
        public long BattleId { get; set; }
        public int SpeedPoints { get; set; }
        public int SpeedPointsPerTurn { get; set; }
        public int TilesPerTick { get; set; }
        /// <summary>
        /// View distance is a constant 2, one more than a peasant's, and cannot be set.
        /// </summary>
        public int ViewDistance => 2;
        public DiscretePointDto Position { get; set; }
        public MovementOrderDto MovementOrder { get; set; }
        public bool IsLocked { get; set; }

        public int Amount { get; set; }

        public long LoadoutId { get; set; }

        public bool Defeated { get; set; }

        public bool Deleted { get; set; }

        public ArmyOrder ArmyOrder { get; set; }
    }
}
