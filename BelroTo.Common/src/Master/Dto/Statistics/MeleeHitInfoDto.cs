/*
 * Hit record extended with a sweet spot value and the attacker's animation name.
 */
namespace BelroTo.Common.Master.Dto.Statistics
{
    public class MeleeHitInfoDto : HitInfoDto
    {
        public float SweetSpot { get; set; }
        public string AttackerAnimation { get; set; }
    }
}
