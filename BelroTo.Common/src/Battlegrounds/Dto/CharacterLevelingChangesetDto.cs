/*
 * Collects one leveling change for a character: point balances, stats, skills, and the perks
 * bought and sold. Each member is backed by a private field that its getter creates on first read,
 * so a read returns a usable object even if nothing was ever assigned.
 */
using System;
using System.Collections.Generic;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class CharacterLevelingChangesetDto
    {
        private CharacterLevelingChangesetPointsDto _points;
        private CharacterStatsDto _stats;
        private CharacterSkillsDto _skills;
        private List<CharacterPerk> _boughtPerks;
        private List<CharacterPerk> _soldPerks;


        /// <summary>
        /// The first get stores a new instance, so later gets return that same object and changes
        /// made through it persist.
        /// </summary>
        public CharacterLevelingChangesetPointsDto Points
        {
            get { return _points ?? (_points = new CharacterLevelingChangesetPointsDto()); }
            set { _points = value; }
        }
        public CharacterStatsDto Stats
        {
            get { return _stats ?? (_stats = new CharacterStatsDto());}
            set { _stats = value; }
        }
        public CharacterSkillsDto Skills
        {
            get { return _skills ?? (_skills = new CharacterSkillsDto());}
            set { _skills = value; }
        }
        /// <summary>
        /// Callers can Add straight to BoughtPerks or SoldPerks without creating the list first;
        /// assigning null makes the next read create a fresh empty list.
        /// </summary>
        public List<CharacterPerk> BoughtPerks
        {
            get { return _boughtPerks ?? (_boughtPerks = new List<CharacterPerk>()); }
            set { _boughtPerks = value; }
        }
        public List<CharacterPerk> SoldPerks
        {
            get { return _soldPerks ?? (_soldPerks = new List<CharacterPerk>()); }
            set { _soldPerks = value; }
        }
    }

    /// <summary>
    /// Plain counters for respec, respec items and the stat-to-skill conversion balance, reached
    /// through the Points property.
    /// </summary>
    public class CharacterLevelingChangesetPointsDto
    {
        public Int32 Respec { get; set; }
        public Int32 RespecItems { get; set; }
        public Int32 StatToSkillConversionBalance { get; set; }
    }
}
