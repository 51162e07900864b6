/*
 * Tracks one quest for a character: its id and QuestType, an array of objective progress values,
 * difficulty, and whether rewards are claimed.
 */
using System;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class QuestDto
    {
        public Int64 CharacterId { get; set; }
        public Int64 QuestId { get; set; }
        public BelroTo.Common.Common.QuestType QuestType { get; set; }
        public Int32[] ObjectiveProgress { get; set; }
        public Int32 Difficulty { get; set; }
        public Boolean RewardsClaimed { get; set; }
    }
}
