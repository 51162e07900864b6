/*
 * Extension methods that translate characters and state enums between the shared DTO types and the
 * Epic game-mode entities. The character mappings copy identity fields only. Each enum mapping
 * uses an explicit switch rather than a numeric cast, so the two enum definitions may differ in
 * their underlying values.
 */
using System;
using BelroTo.Common;
using BelroTo.Common.Master.Dto.SequentialBattle;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic;
using Entities = BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using EpicCharacter = BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.EpicCharacter;

namespace BelroTo.Mod
{
    internal static class CharacterMapper
    {
        /// <summary>
        /// Only Id and Name come from the DTO. The owning player is passed in rather than looked
        /// up, so the caller must build the player first and hand it to each of its characters.
        /// </summary>
        public static EpicCharacter Map(this CharacterDto dto, EpicPlayer player, bool registerItems = true) => new EpicCharacter
        {
            Id = dto.Id,
            Player = player,
            Name = dto.Name
        };

        /// <summary>
        /// Only Id and TypeId are carried over, so any quality values on the item are not part of
        /// the result.
        /// </summary>
        public static SequentialBattleItemDto MapToSequentialBattleItemDto(this EpicItemDto source) =>
            new SequentialBattleItemDto()
            {
                Id = source.Id,
                TypeId = source.TypeId,
            };

        /// <summary>
        /// Reverse of the entity mapping above; it copies Id and Name only and does not write the
        /// Player link back.
        /// </summary>
        public static CharacterDto Map(this EpicCharacter character) => new CharacterDto
        {
            Id = character.Id,
            Name = character.Name
        };

        /// <summary>
        /// A value with no matching case, such as an undefined numeric cast, throws
        /// ArgumentOutOfRangeException rather than silently mapping to a default.
        /// </summary>
        public static ControlledState Map(this Entities.ControlledState state)
        {
            switch (state)
            {
                case Entities.ControlledState.Player:
                    return ControlledState.Player;
                case Entities.ControlledState.Ai:
                    return ControlledState.Ai;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }

        /// <summary>
        /// Inverse of the mapping above; the two together round-trip Player and Ai.
        /// </summary>
        public static Entities.ControlledState Map(this ControlledState state)
        {
            switch (state)
            {
                case ControlledState.Player:
                    return Entities.ControlledState.Player;
                case ControlledState.Ai:
                    return Entities.ControlledState.Ai;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }

        /// <summary>
        /// Covers Inactive, InProp and Active; any other value throws.
        /// </summary>
        public static CharacterState Map(this Entities.CharacterState state)
        {
            switch (state)
            {
                case Entities.CharacterState.Inactive:
                    return CharacterState.Inactive;
                case Entities.CharacterState.InProp:
                    return CharacterState.InProp;
                case Entities.CharacterState.Active:
                    return CharacterState.Active;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }

        /// <summary>
        /// Inverse of the mapping above; when a state is added to either enum, both switches need
        /// the new case.
        /// </summary>
        public static Entities.CharacterState Map(this CharacterState state)
        {
            switch (state)
            {
                case CharacterState.Inactive:
                    return Entities.CharacterState.Inactive;
                case CharacterState.InProp:
                    return Entities.CharacterState.InProp;
                case CharacterState.Active:
                    return Entities.CharacterState.Active;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }
    }
}
