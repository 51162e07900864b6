/*
 * Hall of fame row for one clan: its place, fief and troop counts, region and season number.
 */
namespace BelroTo.Common
{
    public class HallOfFameEntryDto
    {
        public string ClanName { get; set; }
        public int Place { get; set; }
        public int Fiefs { get; set; }
        public int Troops { get; set; }
        public string Region { get; set; }
        public int Season { get; set; }
    }
}
