/*
 * Weapon damage split into whole-number cut, pierce and blunt values.
 */
namespace BelroTo.Common.Master.Dto.Shared
{
    public class WeaponDamageDto
    {
        public int Cut { get; set; }
        public int Pierce { get; set; }
        public int Blunt { get; set; }
    }
}
