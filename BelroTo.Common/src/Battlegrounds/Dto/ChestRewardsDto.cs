/*
 * Holds a chest's rewards as public fields; AddRewards merges another chest's rewards into this
 * one.
 */
using System;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class ChestRewardsDto
    {
        public Int32 Rarity;
        public Int32 XP;
        public Int32 CP;
        public Int32 Troops;
        public Int32 RespecItems;
        public Int32 NumberOfItems;
        public Int64 UnlockableItemId;

        /// <summary>
        /// Rarity keeps the higher of the two, any nonzero UnlockableItemId replaces the current
        /// one so the last merged wins, and the counters add; e.g. merging Rarity 2, XP 50 into
        /// Rarity 1, XP 30 gives Rarity 2, XP 80. A null dto throws.
        /// </summary>
        public void AddRewards(ChestRewardsDto dto)
        {
            if (dto.Rarity > Rarity)
            {
                Rarity = dto.Rarity;
            }

            if (dto.UnlockableItemId != 0)
            {
                UnlockableItemId = dto.UnlockableItemId;
            }

            XP += dto.XP;
            CP += dto.CP;
            Troops += dto.Troops;
            RespecItems += dto.RespecItems;
            NumberOfItems += dto.NumberOfItems;
        }
    }
}
