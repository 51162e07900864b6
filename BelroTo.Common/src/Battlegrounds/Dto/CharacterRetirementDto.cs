/*
 * Records a retirement choice together with an unlocked perk id and an item id.
 */
using System;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class CharacterRetirementDto
    {
        public RetirementChoice RetirementChoice { get; set; }
        public Int32 UnlockedPerkId { get; set; }
        public Int32 ItemId { get; set; }
    }
}
