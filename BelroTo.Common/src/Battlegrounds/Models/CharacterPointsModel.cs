/*
 * Holds a character's point totals and item counts as eleven integer properties, each raising
 * PropertyChanged only when its value changes. Values move between this model and its DTO through
 * FromDto and ToDto, and between models through CopyFrom and Clone. The leveling model uses one
 * instance as the current state and another as the projected result, copying the first into the
 * second on every recalculation and then adjusting the copy.
 */
using BelroTo.Common.Battlegrounds.Dto;

namespace BelroTo.Common.Battlegrounds.Models
{
    public class CharacterPointsModel : System.ComponentModel.INotifyPropertyChanged
    {
        #region Constructor

        /// <summary>
        /// All totals start at zero.
        /// </summary>
        public CharacterPointsModel()
        {
        }

        /// <summary>
        /// A null dto throws on the first field read.
        /// </summary>
        public CharacterPointsModel(CharacterPointsDto dto)
        {
            FromDto(dto);
        }

        #endregion Constructor

        #region Stat

        private int _stat;

        /// <summary>
        /// In the leveling model this is spent at one per stat level and moved one for one against
        /// Skill by conversions. It may go negative there, which marks the result invalid.
        /// </summary>
        public int Stat
        {
            get { return _stat; }
            set
            {
                if(_stat == value) { return; }

                _stat = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Stat)));
            }
        }

        #endregion Stat

        #region Skill

        private int _skill;

        /// <summary>
        /// In the leveling model this is spent at three per skill level and by perk purchases, and
        /// refunded when levels or perks are given back.
        /// </summary>
        public int Skill
        {
            get { return _skill; }
            set
            {
                if(_skill == value) { return; }

                _skill = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Skill)));
            }
        }

        #endregion Skill

        #region Respec

        private int _respec;

        /// <summary>
        /// In the leveling model this is spent when stats or skills are lowered and raised by
        /// bought respecs.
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

        #region FullRespec

        private int _fullRespec;

        public int FullRespec
        {
            get { return _fullRespec; }
            set
            {
                if(_fullRespec == value) { return; }

                _fullRespec = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(FullRespec)));
            }
        }

        #endregion FullRespec

        #region Currency

        private int _currency;

        /// <summary>
        /// In the leveling model this pays one per bought respec and one per new stat/skill
        /// conversion.
        /// </summary>
        public int Currency
        {
            get { return _currency; }
            set
            {
                if(_currency == value) { return; }

                _currency = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Currency)));
            }
        }

        #endregion Currency

        #region Troops

        private int _troops;

        public int Troops
        {
            get { return _troops; }
            set
            {
                if(_troops == value) { return; }

                _troops = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Troops)));
            }
        }

        #endregion Troops

        #region Chests

        /// <summary>
        /// The four chest counters are carried through the DTO and copy methods like the other
        /// totals.
        /// </summary>
        private int _commonChests;
        private int _uncommonChests;
        private int _rareChests;
        private int _royalChests;

        public int CommonChests
        {
            get { return _commonChests; }
            set
            {
                if(_commonChests == value) { return; }

                _commonChests = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(CommonChests)));
            }
        }

        public int UncommonChests
        {
            get { return _uncommonChests; }
            set
            {
                if(_uncommonChests == value) { return; }

                _uncommonChests = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(UncommonChests)));
            }
        }

        public int RareChests
        {
            get { return _rareChests; }
            set
            {
                if(_rareChests == value) { return; }

                _rareChests = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(RareChests)));
            }
        }

        public int RoyalChests
        {
            get { return _royalChests; }
            set
            {
                if(_royalChests == value) { return; }

                _royalChests = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(RoyalChests)));
            }
        }

        #endregion Chests

        #region DTO methods

        /// <summary>
        /// Each assignment goes through its setter, so a listener gets one notification per field
        /// that differs, in the order listed. A new property must also be added here, in ToDto,
        /// CopyFrom and Clone, or it is dropped when values are transferred.
        /// </summary>
        public void FromDto(CharacterPointsDto dto)
        {
            Stat          = dto.Stat;
            Skill         = dto.Skill;
            Respec        = dto.Respec;
            RespecItems   = dto.RespecItems;
            FullRespec    = dto.FullRespec;
            Currency      = dto.Currency;
            Troops        = dto.Troops;
            CommonChests  = dto.CommonChests;
            UncommonChests= dto.UncommonChests;
            RareChests    = dto.RareChests;
            RoyalChests   = dto.RoyalChests;
        }

        /// <summary>
        /// Overwrites every field of the given DTO with this model's values.
        /// </summary>
        public void ToDto(CharacterPointsDto dto)
        {
            dto.Stat           = Stat;
            dto.Skill          = Skill;
            dto.Respec         = Respec;
            dto.RespecItems    = RespecItems;
            dto.FullRespec     = FullRespec;
            dto.Currency       = Currency;
            dto.Troops         = Troops;
            dto.CommonChests   = CommonChests;
            dto.UncommonChests = UncommonChests;
            dto.RareChests     = RareChests;
            dto.RoyalChests    = RoyalChests;
        }

        /// <summary>
        /// Fills a newly created DTO through the overload above.
        /// </summary>
        public CharacterPointsDto ToDto()
        {
            var dto = new CharacterPointsDto();
            ToDto(dto);
            return dto;
        }

        #endregion DTO methods

        #region Model copy methods

        /// <summary>
        /// The leveling model calls this to reset its projected points to the current ones. Only
        /// fields that differ raise a notification, and a null model throws.
        /// </summary>
        public void CopyFrom(CharacterPointsModel model)
        {
            Stat          = model.Stat;
            Skill         = model.Skill;
            Respec        = model.Respec;
            RespecItems   = model.RespecItems;
            FullRespec    = model.FullRespec;
            Currency      = model.Currency;
            Troops        = model.Troops;
            CommonChests  = model.CommonChests;
            UncommonChests= model.UncommonChests;
            RareChests    = model.RareChests;
            RoyalChests   = model.RoyalChests;
        }

        /// <summary>
        /// Builds a separate instance with the same values. Subscribers of this object are not
        /// carried over, and no events fire because the new object has no listeners yet.
        /// </summary>
        public CharacterPointsModel Clone()
        {
            var clone = new CharacterPointsModel();
            clone.Stat          = Stat;
            clone.Skill         = Skill;
            clone.Respec        = Respec;
            clone.RespecItems   = RespecItems;
            clone.FullRespec    = FullRespec;
            clone.Currency      = Currency;
            clone.Troops        = Troops;
            clone.CommonChests  = CommonChests;
            clone.UncommonChests= UncommonChests;
            clone.RareChests    = RareChests;
            clone.RoyalChests   = RoyalChests;
            return clone;
        }

        #endregion Model copy methods

        #region PropertyChanged events

        /// <summary>
        /// Raised by every setter with the property name, only when the stored value actually
        /// changes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion PropertyChanged events
    }
}
