/*
 * Holds one character's barracks profile as plain data: identity, appearance, experience, level
 * and generation, point, stat, skill and slot blocks, perks, titles, per-mode battle statistics
 * and clan marking. Every member is a public read-write property with no logic. The empty
 * constructor leaves references null and numbers zero, so callers or a serializer must fill
 * whatever they later read.
 */
using System;
using System.Collections.Generic;
using BelroTo.Common.Battlegrounds.Stats;



namespace BelroTo.Common.Battlegrounds.Dto {

    public class BarrackCharacterDto
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string CharMorphData { get; set; }
        public List<VisualFeatureDto> VisualFeatures { get; set; }
        public long Xp { get; set; }
        public int Level { get; set; }
        public int Generation { get; set; }
        public bool HorseTrainer { get; set; }
        public CharacterPointsDto Points { get; set; }
        public CharacterStatsDto Stats { get; set; }
        public CharacterSkillsDto Skills { get; set; }
        public CharacterSlotsDto Slots { get; set; }
        public List<CharacterPerk> Perks { get; set; }
        public List<CharacterPerk> UnlockedPerks { get; set; }
        public List<TitleDto> Titles { get; set; }
        public TitleDto SelectedTitle { get; set; }
        public SequentialBattleStatsDto SequentialBattleStats { get; set; }
        public SkirmishStatsDto SkirmishStats { get; set; }
        public StrategicMapStatsDto StrategicMapStats { get; set; }
        public string ClanEmblem { get; set; }
        public uint ClanEmblemColour { get; set; }
        public string ClanTag { get; set; }
        /// <summary>
        /// Stays DateTime.MinValue until assigned.
        /// </summary>
        public DateTime MostRecentFirstWin { get; set; }

        public BarrackCharacterDto()
        {

        }
    }

}
