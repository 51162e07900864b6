/*
 * Hit record extended with arrow type, height bonus, height difference and distance traveled.
 */
namespace BelroTo.Common.Master.Dto.Statistics
{
    public class RangedHitInfoDto : HitInfoDto
    {
        public string ArrowType { get; set; }
        public float HeightBonus { get; set; }
        public float HeightDifference { get; set; }
        public float DistanceTraveled { get; set; }
    }
}
