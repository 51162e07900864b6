/*
 * Wraps one master-data perk with three flags that the leveling model recalculates: whether the
 * perk is held in the projected result, whether its skill tier is met, and whether the tier check
 * is waived. Each setter is internal and raises PropertyChanged only when the value actually
 * changes.
 */
using BelroTo.Common.Battlegrounds.Dto;

namespace BelroTo.Common.Battlegrounds.Models
{
    public class CharacterLevelingPerkModel : System.ComponentModel.INotifyPropertyChanged
    {
        #region Constructor

        /// <summary>
        /// The master data stays fixed for the life of the object; only the flags change.
        /// </summary>
        public CharacterLevelingPerkModel(PerkDto masterData)
        {
            MasterData = masterData;
        }

        #endregion Constructor

        #region Master-data

        public PerkDto MasterData { get; private set; }

        #endregion Master-data

        #region NoSkillTierRequirement

        private bool _noSkillTierRequirement;

        /// <summary>
        /// When true, the leveling model treats the tier requirement as met regardless of skill
        /// level; CalculateNew clears it on every pass.
        /// </summary>
        public bool NoSkillTierRequirement
        {
            get { return _noSkillTierRequirement; }
            internal set
            {
                if (_noSkillTierRequirement == value)
                {
                    return;
                }

                _noSkillTierRequirement = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(NoSkillTierRequirement)));
            }
        }

        #endregion NoSkillTierRequirement

        #region MeetsSkillTierRequirement

        private bool _meetsSkillTierRequirement;

        /// <summary>
        /// Set by UpdatePerkRequirements from the projected skill level. A perk that is Bought
        /// while this is false makes the leveling result invalid.
        /// </summary>
        public bool MeetsSkillTierRequirement
        {
            get { return _meetsSkillTierRequirement; }
            internal set
            {
                if (_meetsSkillTierRequirement == value)
                {
                    return;
                }

                _meetsSkillTierRequirement = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(MeetsSkillTierRequirement)));
            }
        }

        #endregion MeetsSkillTierRequirement

        #region Bought

        private bool _bought;

        /// <summary>
        /// True for perks in the current list plus pending purchases, minus pending sales.
        /// </summary>
        public bool Bought
        {
            get { return _bought; }
            internal set
            {
                if (_bought == value)
                {
                    return;
                }

                _bought = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Bought)));
            }
        }

        #endregion Bought

        #region PropertyChanged events

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion PropertyChanged events
    }
}
