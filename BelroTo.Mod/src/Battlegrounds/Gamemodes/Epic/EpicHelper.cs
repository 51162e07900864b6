/*
 * Extension and lookup helpers for the Epic mode. A Player is resolved to its EpicPlayer through
 * the Epic server, and from there to its active character. An army order kind is mapped to its DTO
 * type. Props near a position are gathered from the per-type prop grids by tile neighbourhood and
 * distance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Sdk.Internals;

using static BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid.GridHelper;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic
{
    static class EpicHelper
    {
        public static EpicCharacter GetEpicAgent(this Player player)
        {
            return player.GetEpicPlayer().ActiveCharacter;
        }

        public static EpicPlayer GetEpicPlayer(this Player player)
        {
            return BelroTo.EpicMode.Server.GetEpicPlayer(player);
        }

        /// <summary>
        /// Only the three listed order kinds map to a type; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static Type OrderType(this ArmyOrderType type)
        {
            switch (type)
            {
                case ArmyOrderType.MoveArmyOrderDto:
                    return typeof(MoveArmyOrderDto);
                case ArmyOrderType.GarrisonArmyOrderDto:
                    return typeof(GarrisonArmyOrderDto);
                case ArmyOrderType.AttackArmyOrderDto:
                    return typeof(AttackArmyOrderDto);
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// For each chosen grid type, this takes the tile containing position plus its nearby tiles
        /// and keeps the props within radius of position. A type whose grid has no tile at position
        /// adds nothing.
        /// </summary>
        public static List<PropGridCellObject> GetPropsAroundPosition(Vector3 position, PropGridType[] includeTypes, PropGridType[] excludeTypes, float radius = 100)
        {
            var result = new List<PropGridCellObject>();
            // An empty includeTypes means every PropGridType value, and excludeTypes is still
            // applied to that full set.
            foreach (var type in includeTypes.Length > 0 ? includeTypes : (PropGridType[])Enum.GetValues(typeof(PropGridType)))
            {
                if (excludeTypes.Contains(type))
                    continue;
                var tile = PropGrids[(int)type].GetTile(position);
                if (tile is null)
                    continue;

                // The distance test is strict: a prop exactly radius away (100 by default) is left
                // out.
                result.AddRange(tile.GetNearbyTiles().SelectMany(tile => tile.Props).Where(prop => GeomHelper.GetDistance(prop.Position.GlobalOrigin, position) < radius).ToList());
            }

            return result;
        }
    }
}
