/*
 * Exposes the tile claim in progress on the selected hex, the peasants committed to it and the
 * number it requires.
 */
using BelroTo.Common.Master.Dto.EpicNew;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map
{
    class TileClaiming
    {
        EpicActions _actions => TheEpic.Self.Actions;
        public TileClaimInProgressDto TileClaim
        {
            get
            {
                var hex = _actions.TileSelection.SelectedHex;
                if (hex == null)
                    return null;

                var tileClaims = TheEpic.Entities<TileClaimInProgressDto>().Where(x => x.Position == hex.EpicCoords).ToList();

                // If several claims share the position, the first in entity order is used.
                if (!tileClaims.Any())
                    return null;
                return tileClaims.First();
            }
        }

        public IEnumerable<PeasantDto> CommittedPeasants => TheEpic.Entities<PeasantDto>(TileClaim?.PeasantIds);
        /// <summary>
        /// -1 signals that the selected hex has no claim.
        /// </summary>
        public int RequiredPeasants => TileClaim?.PeasantsRequired ?? -1;
    }
}
