/*
 * Settlements convert between DTO and EpicSettlement form, with the ownership polygon going
 * through the polygon mappers and id, name and faction flag copied unchanged. On the DTO side, the
 * ownership object comes from the server controller's Ownerships store or is newly constructed,
 * depending on the server flag.
 */
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Server;

namespace BelroTo.Mod
{
    static class SettlementMapper
    {
        public static EpicSettlement Map(this SettlementDto dto, bool server = true)
        {
            // With server left at its default of true, EpicServerController.Self must be
            // available; passing false builds a standalone EpicOwnership instead.
            var ownership = server ? EpicServerController.Self.Ownerships.ObtainObject() : new EpicOwnership();
            // Replaces any polygon the obtained ownership object already held.
            ownership.Polygon = dto.Ownership.Map();
            
            return new EpicSettlement()
            {
                Id = dto.Id,
                Name = dto.Name,
                Ownership = ownership,
                InFaction = dto.InFaction
            };
        }

        public static SettlementDto Map(this EpicSettlement settlement)
        {
            return new SettlementDto()
            {
                Id = settlement.Id,
                Ownership = settlement.Ownership.Polygon.Map(),
                Name = settlement.Name,
                InFaction = settlement.InFaction
            };
        }
    }
}
