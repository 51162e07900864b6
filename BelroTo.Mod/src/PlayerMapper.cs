/*
 * Builds an Epic player entity from its DTO, including faction, waypoints and its characters. The
 * player is created first, and each character is then mapped with a reference to that same
 * instance. The resulting list becomes the player's Family.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;

namespace BelroTo.Mod
{
    internal static class PlayerMapper
    {
        public static EpicPlayer Map(this PlayerDto dto, bool registerItems = true)
        {
            // Faction stays null when the DTO has no FactionInfo. Every waypoint is mapped eagerly
            // into a new list, so Waypoints must not be null.
            var epicPlayer = new EpicPlayer
            {
                Id = dto.Id,
                Name = dto.Name,
                PlayerPassword = dto.PlayerPassword,
                Faction = dto.FactionInfo?.Map(),
                SelectedHome = dto.SelectedHomeId,
                Waypoints = dto.Waypoints.Select(waypointDto => waypointDto.Map()).ToList()
            };
            // Characters are mapped after the player object exists because each one needs it as
            // its Player back-reference.
            var characters = new List<EpicCharacter>();
            foreach (var characterDto in dto.Characters)
            {
                // The registerItems flag is forwarded unchanged to the character mapping.
                var epicCharacter = characterDto.Map(epicPlayer, registerItems);
                characters.Add(epicCharacter);
            }
            epicPlayer.Family = characters;
            return epicPlayer;
        }

        /// <summary>
        /// The DTO's FactionId becomes the entity's Id.
        /// </summary>
        public static EpicFactionInfo Map(this FactionInfoDto dto) => new EpicFactionInfo
        {
            Id = dto.FactionId,
            FactionName = dto.FactionName,
            Rank = dto.Rank,
        };
    }
}
