/*
 * Looks up the castle or home castle standing on the currently selected hex by matching entity
 * positions against the hex's EpicCoords.
 */
using BelroTo.Common.Master.Dto.EpicNew;
using System.Linq;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map
{
    class Castles
    {
        EpicActions _actions => TheEpic.Self.Actions;
        public CastleDto Castle
        {
            get
            {
                var hex = _actions.TileSelection.SelectedHex;
                // Both getters return null when nothing is selected or no castle of that kind sits
                // there; ArmyRecruitment tests HomeCastle first.
                if (hex == null)
                    return null;

                return TheEpic.Entities<CastleDto>().FirstOrDefault(x => x.Position == hex.EpicCoords);
            }
        }

        public HomeCastleDto HomeCastle
        {
            get
            {
                var hex = _actions.TileSelection.SelectedHex;
                if (hex == null)
                    return null;

                return TheEpic.Entities<HomeCastleDto>().FirstOrDefault(x => x.Position == hex.EpicCoords);
            }
        }
    }
}
