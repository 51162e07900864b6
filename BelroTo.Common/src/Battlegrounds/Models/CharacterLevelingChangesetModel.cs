/*
 * Holds a character's pending leveling changes (points, stats, skills, and bought and sold perks)
 * and converts them to and from a DTO. FromDto refills the existing sub-models and lists in place,
 * ToDto builds a new DTO, and Clone copies everything into a fresh instance.
 */
using BelroTo.Common.Battlegrounds.Dto;
using System.Collections.Generic;
using System.ComponentModel;

namespace BelroTo.Common.Battlegrounds.Models
{
    public class CharacterLevelingChangesetModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The sub-models are get-only and created once, so FromDto and Clone fill them through
        /// their own methods instead of replacing them.
        /// </summary>
        public CharacterLevelingChangesetPointsModel Points { get; } = new CharacterLevelingChangesetPointsModel();
        public CharacterStatsModel Stats { get; } = new CharacterStatsModel();
        public CharacterSkillsModel Skills { get; } = new CharacterSkillsModel();

        public List<CharacterPerk> BoughtPerks { get; } = new List<CharacterPerk>();
        public List<CharacterPerk> SoldPerks { get; } = new List<CharacterPerk>();

        public event PropertyChangedEventHandler PropertyChanged;

        public void FromDto(CharacterLevelingChangesetDto dto)
        {
            Points.FromDto(dto.Points);
            Stats.FromDto(dto.Stats);
            Skills.FromDto(dto.Skills);

            // Clears before adding, so a second call replaces the perks; a null list
            // throws ArgumentNullException.
            BoughtPerks.Clear();
            BoughtPerks.AddRange(dto.BoughtPerks);
            SoldPerks.Clear();
            SoldPerks.AddRange(dto.SoldPerks);
        }

        public CharacterLevelingChangesetDto ToDto()
        {
            // The perk lists are new lists, so changing the DTO's lists leaves this model's lists
            // unchanged, though both share the same perk elements.
            return new CharacterLevelingChangesetDto
            {
                Points = Points.ToDto(),
                Skills = Skills.ToDto(),
                Stats = Stats.ToDto(),
                BoughtPerks = new List<CharacterPerk>(BoughtPerks),
                SoldPerks = new List<CharacterPerk>(SoldPerks)
            };
        }

        public CharacterLevelingChangesetModel Clone()
        {
            var clone = new CharacterLevelingChangesetModel();

            clone.Points.CopyFrom(Points);
            clone.Stats.CopyFrom(Stats);
            clone.Skills.CopyFrom(Skills);

            // A new clone's lists start empty, so AddRange needs no Clear here.
            clone.BoughtPerks.AddRange(BoughtPerks);
            clone.SoldPerks.AddRange(SoldPerks);
            return clone;
        }
    }
}
