/*
 * Carries per-character barracks state with the same members as BarracksInitialDataDto except
 * MasterData and HallOfFameEntries, so it can be sent without the master lists.
 */
using System;
using System.Collections.Generic;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class BarracksPartialDataDto
    {
        public BarrackCharacterDto Character { get; set; }
        public ItemsSummaryDto Items { get; set; }

        public List<AwardedItemDto> AwardedItems { get; set; }
        public List<QuestDto> Quests { get; set; }

        public Boolean HasCompletedTutorial { get; set; }

        public Int32 QuestProgression { get; set; }
    }
}
