/*
 * Stores four integer skill values behind properties that raise PropertyChanged only when a value
 * really changes, so each real edit reaches listeners once. The indexer, FromDto, CopyFrom and
 * Clone all write through those same setters, so every path that alters a value notifies in the
 * same way. Conversion to and from CharacterSkillsDto copies the four values one by one, either
 * into an object the caller supplies or into a new one.
 */
using System;
using System.ComponentModel;
using BelroTo.Common.Battlegrounds.Dto;

namespace BelroTo.Common.Battlegrounds.Models
{
    public class CharacterSkillsModel : INotifyPropertyChanged
    {
        /// <summary>
        /// These backing fields start at zero, and the parameterless constructor leaves them there
        /// without raising any event.
        /// </summary>
        private int _melee;
        private int _ranged;
        private int _cavalry;
        private int _armor;

        public CharacterSkillsModel() { }
        public CharacterSkillsModel(CharacterSkillsDto dto)
        {
            // The values pass through the setters before anyone can subscribe, so nothing is
            // notified during construction. A null dto throws NullReferenceException here.
            FromDto(dto);
        }
        
        public int Melee
        {
            get
            {
                return _melee;
            }
            set
            {
                // Equal values return early. Setting Melee from 5 to 5 raises nothing, while
                // setting it from 5 to 7 raises one event named "Melee".
                if (_melee == value)
                {
                    return;
                }
                _melee = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Melee)));
            }
        }
        
        public int Ranged
        {
            get
            {
                return _ranged;
            }
            set
            {
                if (_ranged == value)
                {
                    return;
                }
                _ranged = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Ranged)));
            }
        }
        
        public int Cavalry
        {
            get
            {
                return _cavalry;
            }
            set
            {
                if (_cavalry == value)
                {
                    return;
                }
                _cavalry = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Cavalry)));
            }
        }
        
        public int Armor
        {
            get
            {
                return _armor;
            }
            set
            {
                if (_armor == value)
                {
                    return;
                }
                _armor = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Armor)));
            }
        }

        /// <summary>
        /// Maps a CharacterSkill value to the matching property. Any value outside the four handled
        /// cases, such as an arbitrary integer cast to the enum, throws ArgumentOutOfRangeException
        /// on both get and set.
        /// </summary>
        public int this[CharacterSkill skill]
        {
            get
            {
                switch (skill)
                {
                    case CharacterSkill.Armor:
                        return Armor;
                    case CharacterSkill.Cavalry:
                        return Cavalry;
                    case CharacterSkill.Melee:
                        return Melee;
                    case CharacterSkill.Ranged:
                        return Ranged;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(skill), $"Invalid value {skill}");
                }
            }
            set
            {
                switch (skill)
                {
                    case CharacterSkill.Armor:
                        Armor = value;
                        return;
                    case CharacterSkill.Cavalry:
                        Cavalry = value;
                        return;
                    case CharacterSkill.Melee:
                        Melee = value;
                        return;
                    case CharacterSkill.Ranged:
                        Ranged = value;
                        return;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(skill), $"Invalid value {skill}");
                }
            }
        }

        /// <summary>
        /// Assigns in the order Armor, Cavalry, Melee, Ranged. Listeners get up to four events in
        /// that order, with unchanged fields skipped.
        /// </summary>
        public void FromDto(CharacterSkillsDto dto)
        {
            Armor      = dto.Armor;
            Cavalry    = dto.Cavalry;
            Melee      = dto.Melee;
            Ranged     = dto.Ranged;
        }

        /// <summary>
        /// Overwrites only these four members of the given dto in place. A null dto throws
        /// NullReferenceException.
        /// </summary>
        public void ToDto(CharacterSkillsDto dto)
        {
            dto.Armor      = Armor;
            dto.Cavalry    = Cavalry;
            dto.Melee      = Melee;
            dto.Ranged     = Ranged;
        }

        public CharacterSkillsDto ToDto()
        {
            var dto = new CharacterSkillsDto();
            ToDto(dto);
            return dto;
        }

        /// <summary>
        /// Uses the same change-only notification as FromDto. Passing this same instance raises no
        /// events, because every value already matches.
        /// </summary>
        public void CopyFrom(CharacterSkillsModel model)
        {
            Armor      = model.Armor;
            Cavalry    = model.Cavalry;
            Melee      = model.Melee;
            Ranged     = model.Ranged;
        }

        /// <summary>
        /// The copy starts with no subscribers, so its initializer raises no events. Handlers
        /// attached to this instance are not carried over.
        /// </summary>
        public CharacterSkillsModel Clone()
        {
            return new CharacterSkillsModel()
            {
                Melee = Melee,
                Ranged = Ranged,
                Cavalry = Cavalry,
                Armor = Armor,
            };
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
