/*
 * Holds the point-related part of a leveling changeset: bought or sold respecs, a respec-item
 * count, and a stat/skill conversion. The conversion is stored as two non-negative sides that are
 * read and written together as one signed balance. Every setter raises PropertyChanged only when
 * the value differs. The DTO carries only the signed balance, so FromDto rebuilds the two sides
 * through the balance setter, while CopyFrom copies both sides as they stand.
 */
using System;
using BelroTo.Common.Battlegrounds.Dto;

namespace BelroTo.Common.Battlegrounds.Models
{
    public class CharacterLevelingChangesetPointsModel : System.ComponentModel.INotifyPropertyChanged
    {
        #region Constructor

        public CharacterLevelingChangesetPointsModel()
        {
        }

        /// <summary>
        /// Fills the fields from the DTO through the setters; a null dto throws a
        /// NullReferenceException on the first read.
        /// </summary>
        public CharacterLevelingChangesetPointsModel(CharacterLevelingChangesetPointsDto dto)
        {
            FromDto(dto);
        }

        #endregion Constructor

        #region Respec

        private int _respec;

        /// <summary>
        /// Any int is accepted here, including negative values; no sign rule is enforced by this
        /// class.
        /// </summary>
        public int Respec
        {
            get { return _respec; }
            set
            {
                if(_respec == value) { return; }

                _respec = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Respec)));
            }
        }

        #endregion Respec

        #region RespecItems

        private int _respecItems;

        public int RespecItems
        {
            get { return _respecItems; }
            set
            {
                if(_respecItems == value) { return; }

                _respecItems = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(RespecItems)));
            }
        }

        #endregion RespecItems

        #region Convert Points

        /// <summary>
        /// The balance getter throws when both of these are positive, and the balance setter always
        /// leaves at least one of them at zero.
        /// </summary>
        private int _statToSkill;
        private int _skillToStat;

        public int StatToSkill
        {
            get { return _statToSkill; }
            set
            {
                if(_statToSkill == value) { return; }

                _statToSkill = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(StatToSkill)));
            }
        }

        public int SkillToStat
        {
            get { return _skillToStat; }
            set
            {
                if(_skillToStat == value) { return; }

                _skillToStat = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(SkillToStat)));
            }
        }

        /// <summary>
        /// A positive value means net stat-to-skill conversion and a negative one means net
        /// skill-to-stat. Example: StatToSkill 0 and SkillToStat 4 read as -4; both 0 read as 0.
        /// </summary>
        public int StatToSkillConversionBalance
        {
            get
            {
                if(StatToSkill > 0 && SkillToStat > 0) { throw new InvalidOperationException("StatToSkill and SkillToStat are greater than 0."); }

                if(StatToSkill > 0) { return StatToSkill; }
                if(SkillToStat > 0) { return -SkillToStat; }
                return 0;
            }
            // Outside this assembly the balance can only be changed through the two sides.
            // Example: setting -4 gives StatToSkill 0 and SkillToStat 4; setting 0 clears both.
            internal set
            {
                if(value > 0)
                {
                    // The opposite side is zeroed before this side is set, so the two are never
                    // both positive between the two change notifications, and a listener reading
                    // the balance does not hit the exception.
                    SkillToStat = 0;
                    StatToSkill = value;
                    return;
                }
                
                if(value < 0)
                {
                    StatToSkill = 0;
                    SkillToStat = -value;
                    return;
                }

                // The chained assignment sets SkillToStat first and then StatToSkill; each raises
                // its own notification only if it changed.
                StatToSkill = SkillToStat = 0;
                return;
            }
        }

        #endregion Convert Points

        #region DTO methods

        public void FromDto(CharacterLevelingChangesetPointsDto dto)
        {
            Respec                          = dto.Respec;
            RespecItems                     = dto.RespecItems;
            // Going through the balance setter splits the signed DTO value into the two sides.
            StatToSkillConversionBalance    = dto.StatToSkillConversionBalance;
        }

        public void ToDto(CharacterLevelingChangesetPointsDto dto)
        {
            dto.Respec                          = Respec;
            dto.RespecItems                     = RespecItems;
            // The balance getter throws if both sides are positive, so this call relies on the
            // one-side-zero rule holding.
            dto.StatToSkillConversionBalance    = StatToSkillConversionBalance;
        }

        public CharacterLevelingChangesetPointsDto ToDto()
        {
            var dto = new CharacterLevelingChangesetPointsDto();
            ToDto(dto);
            return dto;
        }

        #endregion DTO methods

        #region Model copy methods

        /// <summary>
        /// Copies the two sides directly instead of through the balance, so a source with both
        /// sides positive is copied as is without throwing.
        /// </summary>
        public void CopyFrom(CharacterLevelingChangesetPointsModel model)
        {
            Respec       = model.Respec;
            RespecItems  = model.RespecItems;
            StatToSkill  = model.StatToSkill;
            SkillToStat  = model.SkillToStat;
        }

        #endregion Model copy methods

        #region PropertyChanged events

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion PropertyChanged events
    }
}
