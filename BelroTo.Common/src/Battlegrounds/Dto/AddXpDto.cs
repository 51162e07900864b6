/*
 * Pairs a character id with the Xp and Cp amounts to add to it.
 */
using System;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class AddXpDto
    {
        public Int64 CharacterId { get; set; }
        public Int32 Xp { get; set; }
        public Int32 Cp { get; set; }
    }
}
