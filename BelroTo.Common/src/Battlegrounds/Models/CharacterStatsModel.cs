/*
 * Keeps four integer stats that notify PropertyChanged subscribers when, and only when, a value
 * changes. Callers can read and write them through the named properties or through an indexer
 * keyed by CharacterStat, and both routes end in the same setters. FromDto and CopyFrom load all
 * four values through those setters, while ToDto and Clone copy them out into a CharacterStatsDto
 * or a new model.
 */
using System;
using System.ComponentModel;
using BelroTo.Common.Battlegrounds.Dto;

namespace BelroTo.Common.Battlegrounds.Models
{
    public class CharacterStatsModel : INotifyPropertyChanged
    {
        /// <summary>
        /// All four default to zero until set. No range check is applied, so negative values are
        /// stored as given.
        /// </summary>
        private int _health;
        private int _damage;
        private int _movementSpeed;
        private int _attackSpeed;

        public CharacterStatsModel() { }
        public CharacterStatsModel(CharacterStatsDto dto)
        {
            // No subscriber can exist yet, so loading here raises nothing. A null dto throws
            // NullReferenceException.
            FromDto(dto);
        }
        
        public int Health
        {
            get
            {
                return _health;
            }
            set
            {
                // The equality check makes repeated writes of the same value silent. For example,
                // setting Health from 100 to 100 raises nothing, and setting it to 80 raises one
                // "Health" event.
                if (_health == value)
                {
                    return;
                }
                _health = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Health)));
            }
        }
        
        public int Damage
        {
            get
            {
                return _damage;
            }
            set
            {
                if (_damage == value)
                {
                    return;
                }
                _damage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Damage)));
            }
        }
        
        public int MovementSpeed
        {
            get
            {
                return _movementSpeed;
            }
            set
            {
                if (_movementSpeed == value)
                {
                    return;
                }
                _movementSpeed = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MovementSpeed)));
            }
        }
        
        public int AttackSpeed
        {
            get
            {
                return _attackSpeed;
            }
            set
            {
                if (_attackSpeed == value)
                {
                    return;
                }
                _attackSpeed = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AttackSpeed)));
            }
        }

        /// <summary>
        /// Lets callers address a stat by enum value. An enum value that matches none of the four
        /// cases throws ArgumentOutOfRangeException, naming the parameter and the bad value.
        /// </summary>
        public int this[CharacterStat stat]
        {
            get
            {
                switch (stat)
                {
                    case CharacterStat.AttackSpeed:
                        return AttackSpeed;
                    case CharacterStat.Damage:
                        return Damage;
                    case CharacterStat.Health:
                        return Health;
                    case CharacterStat.MovementSpeed:
                        return MovementSpeed;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(stat), $"Invalid value {stat}");
                }
            }
            set
            {
                switch (stat)
                {
                    case CharacterStat.AttackSpeed:
                        AttackSpeed = value;
                        return;
                    case CharacterStat.Damage:
                        Damage = value;
                        return;
                    case CharacterStat.Health:
                        Health = value;
                        return;
                    case CharacterStat.MovementSpeed:
                        MovementSpeed = value;
                        return;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(stat), $"Invalid value {stat}");
                }
            }
        }

        /// <summary>
        /// The order is AttackSpeed, Damage, Health, MovementSpeed, and listeners see events in
        /// that order for the fields that differ.
        /// </summary>
        public void FromDto(CharacterStatsDto dto)
        {
            AttackSpeed    = dto.AttackSpeed;
            Damage         = dto.Damage;
            Health         = dto.Health;
            MovementSpeed  = dto.MovementSpeed;
        }

        /// <summary>
        /// Writes into an existing dto, so a caller can refill one instance instead of allocating a
        /// new one. A null dto throws NullReferenceException.
        /// </summary>
        public void ToDto(CharacterStatsDto dto)
        {
            dto.AttackSpeed    = AttackSpeed;
            dto.Damage         = Damage;
            dto.Health         = Health;
            dto.MovementSpeed  = MovementSpeed;
        }

        /// <summary>
        /// Allocates a new dto and fills it through the overload above, so both overloads always
        /// copy the same four fields.
        /// </summary>
        public CharacterStatsDto ToDto()
        {
            var dto = new CharacterStatsDto();
            ToDto(dto);
            return dto;
        }

        /// <summary>
        /// A null model throws NullReferenceException on the first read. Copying from a model with
        /// equal values raises no events.
        /// </summary>
        public void CopyFrom(CharacterStatsModel model)
        {
            AttackSpeed    = model.AttackSpeed;
            Damage         = model.Damage;
            Health         = model.Health;
            MovementSpeed  = model.MovementSpeed;
        }

        /// <summary>
        /// Returns a separate model with equal values. No handlers are copied, so changes on the
        /// clone do not notify this instance's listeners.
        /// </summary>
        public CharacterStatsModel Clone()
        {
            return new CharacterStatsModel()
            {
                Health = Health,
                Damage = Damage,
                MovementSpeed = MovementSpeed,
                AttackSpeed = AttackSpeed,
            };
        }
        
        /// <summary>
        /// Every setter raises this through a null-conditional invoke, so a change with no
        /// subscribers just updates the field.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
