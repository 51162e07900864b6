/*
 * Bundles a first barracks load: shared master data, the character, an item summary, awarded
 * items, quests, tutorial and quest progress, and hall of fame entries.
 */
using System;
using System.Collections.Generic;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class BarracksInitialDataDto
    {
        /// <summary>
        /// MasterData and HallOfFameEntries are the members that BarracksPartialDataDto lacks; the
        /// rest match it by name and type.
        /// </summary>
        public BarracksMasterDataDto MasterData { get; set; }

        public BarrackCharacterDto Character { get; set; }
        public ItemsSummaryDto Items { get; set; }

        public List<AwardedItemDto> AwardedItems { get; set; }
        public List<QuestDto> Quests { get; set; }

        public Boolean HasCompletedTutorial { get; set; }

        public Int32 QuestProgression { get; set; }

        public List<HallOfFameEntryDto> HallOfFameEntries { get; set; }
    }
}
