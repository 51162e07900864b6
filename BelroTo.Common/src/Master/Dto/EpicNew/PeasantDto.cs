/*
 * Peasant group on the epic map with the same ids, position, speed, amount, movement order, lock
 * and deletion fields as ArmyDto, plus a recruitment order and a peasant order. Its view distance
 * is a constant 1.
 */
using BelroTo.Common.Master.Dto.Epic;

namespace BelroTo.Common.Master.Dto.EpicNew
{
    public class PeasantDto : IMapEntity, IUnitEntity
    {
        public long Id { get; set; }
        public int SpeedPoints { get; set; }
        public int SpeedPointsPerTurn { get; set; }
        public int TilesPerTick { get; set; }
        public int Amount { get; set; }
        public long OwnerId { get; set; }
        public long KingdomId { get; set; }
        public long BattleId { get; set; }
        public DiscretePointDto Position { get; set; }
        public MovementOrderDto MovementOrder { get; set; }
        public RecruitmentOrderDto RecruitmentOrder { get; set; }
        public PeasantOrder PeasantOrder { get; set; }
        public bool IsLocked { get; set; }
        public bool Deleted { get; set; }

        public int ViewDistance => 1;
    }
}
