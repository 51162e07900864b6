/*
 * Flattens a prop placed in a grid cell into a DTO carrying its grid and tile location, world
 * transform, quality, type and optional logic.
 */
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;

namespace BelroTo.Mod
{
    internal static class PropObjectMapper
    {
        /// <summary>
        /// Position is the global translation from GetGlobalPosition, while Rotation comes from the
        /// cell-relative Position. Exists mirrors IsUsed, and PropLogic is null when the object has
        /// no Prop.
        /// </summary>
        public static PropObjectDto Map(this PropGridCellObject propObject) => new PropObjectDto
        {
            Id = propObject.Id,
            LocalId = propObject.LocalId,
            TileId = propObject.Position.TileId,
            GridId = propObject.Position.GridId,
            Exists = propObject.IsUsed,
            ModelIndex = (int) propObject.ModelId,
            Position = propObject.GetGlobalPosition().Translation.Map(),
            Quality = propObject.Quality,
            Rotation = propObject.Position.Rotation.Map(),
            TypeId = propObject.PropType.Id,
            Version = propObject.Version,
            PropLogic = propObject.Prop?.Map()
        };

        /// <summary>
        /// Combines grid, tile and local id into one key. The grid and tile ids are cast to int to
        /// fit the constructor.
        /// </summary>
        public static GridTileIdDto GridTileId(this PropGridCellObject propObject) =>
            new GridTileIdDto((int) propObject.Position.GridId, (int) propObject.Position.TileId, propObject.LocalId);
    }
}
