/*
 * Full world snapshot for one player: tick info, item tree, the player's own record, and lists of
 * kingdoms, players, tiles, armies, castles, peasants, troop loadouts, tile claims in progress and
 * battles.
 */
using System.Collections.Generic;
using BelroTo.Common.Battlegrounds.Dto;

namespace BelroTo.Common.Master.Dto.EpicNew
{
    class WorldSummaryDto
    {
        public EpicTickInfoDto TickInfo { get; set; }
        public EpicItemTreeDto EpicItemTree { get; set; }
        public EpicPlayerWithPassphraseDto MyPlayer { get; set; }

        public IList<KingdomDto> Kingdoms { get; set; }
        public IList<EpicPlayerDto> Players { get; set; }

        public IList<TileDto> Tiles { get; set; }

        public IList<ArmyDto> Armies { get; set; }
        public IList<CastleDto> Castles { get; set; }
        public IList<PeasantDto> Peasants { get; set; }
        public IList<TroopLoadoutDto> TroopLoadout { get; set; }
        public IList<TileClaimInProgressDto> TileClaimInProgress { get; set; }
        public IList<BattleDto> Battles { get; set; }
    }
}
