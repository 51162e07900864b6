/*
 * Describes one player's regiment in an army: army and player ids, the player's title and name,
 * and a troop count.
 */
using System;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class RegimentDto
    {
        public Int32 ArmyID { get; set; }
        public Int32 PlayerId { get; set; }
        public TitleDto PlayerTitle { get; set; }
        public String PlayerName { get; set; }
        public Int32 Troops { get; set; }
    }
}
