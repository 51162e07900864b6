/*
 * Defines two field-based records: one gives a character's chest rarity and world chest count, and
 * the other pairs a Rarity with a count.
 */
using System;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class AwardedWorldChestDto
    {
        public Int64 CharacterId;
        /// <summary>
        /// Rarity here is a plain Int32, unlike the Rarity-typed field in ChestCountDto.
        /// </summary>
        public Int32 Rarity;
        public Int32 WorldChestsObtained;
    }

    public class ChestCountDto
    {
        public Rarity Rarity;
        public Int32 Count;

        public ChestCountDto()
        {
        }
        public ChestCountDto(Rarity r, Int32 c)
        {
            Rarity = r;
            Count = c;
        }
    }
}
