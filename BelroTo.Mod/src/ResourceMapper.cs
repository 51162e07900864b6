/*
 * Converts resources between the DTO and entity forms and clones them. A resource is described by
 * its type, quality and quantity.
 */
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;

namespace BelroTo.Mod
{
    internal static class ResourceMapper
    {
        /// <summary>
        /// TypeId must name a registered resource type, because it is resolved through
        /// EpicTypesClasses.TypeById.
        /// </summary>
        public static EpicResource Map(this EpicResourceDto dto) =>
            new EpicResource(EpicTypesClasses.TypeById<EpicResourceType>(dto.TypeId), dto.Quality, dto.Quantity);

        /// <summary>
        /// Only the type id is written, and Map on the DTO side resolves it back to the type
        /// object.
        /// </summary>
        public static EpicResourceDto Map(this EpicResource resource) => new EpicResourceDto
        {
            Quantity = resource.Quantity,
            Quality = resource.Quality,
            TypeId = resource.Type.Id
        };

        /// <summary>
        /// Makes a new instance with the same quality and quantity; the Type object is shared, not
        /// duplicated.
        /// </summary>
        public static EpicResource Copy(this EpicResource resource) => new EpicResource
                                                                          {
            Quality = resource.Quality,
            Quantity = resource.Quantity,
            Type = resource.Type
        };
    }
}
