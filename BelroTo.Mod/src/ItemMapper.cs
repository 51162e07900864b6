/*
 * Converts items between their DTO form, which identifies the type by numeric id, and the entity
 * form, which holds the resolved item type object.
 */
using System;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;

namespace BelroTo.Mod
{
    internal static class ItemMapper
    {
        /// <summary>
        /// The type is resolved through EpicTypesClasses.TypeById, so the DTO's TypeId must be a
        /// registered item type id.
        /// </summary>
        public static EpicItem Map(this EpicItemDto dto) => new EpicItem
        {
            Id = dto.Id,
            CurrentQuality = dto.CurrentQuality,
            MaxQuality = dto.MaxQuality,
            Type = EpicTypesClasses.TypeById<EpicItemType>(dto.TypeId)
        };

        /// <summary>
        /// Stores Type.Id, the key that Map on the DTO side resolves again, so quality and type
        /// survive a round trip.
        /// </summary>
        public static EpicItemDto Map(this EpicItem item) => new EpicItemDto
        {
            Id = item.Id,
            CurrentQuality = item.CurrentQuality,
            MaxQuality = item.MaxQuality,
            TypeId = item.Type.Id
        };
    }
}
