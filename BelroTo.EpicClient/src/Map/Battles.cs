/*
 * Finds the battle on the selected tile by matching units that carry a battle id and stand at that
 * tile's position.
 */
using BelroTo.Common.Master.Dto.EpicNew;
using System.Linq;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map
{
    class Battles
    {
        EpicActions _actions => TheEpic.Self.Actions;
        public BattleDto Battle
        {
            get
            {
                var tile = _actions.TileSelection.SelectedHex?.Tile;
                if (tile == null)
                    return null;

                var units = TheEpic.Entities<IUnitEntity>().ToList();
                // Returns null when no unit on the tile is in a battle.
                return TheEpic.Entities<BattleDto>().Where(x => units.Any(u => u.BattleId == x.Id && u.Position == tile.Position)).ToList().FirstOrDefault();
            }
        }
    }
}
