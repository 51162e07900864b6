/*
 * OwnerCanSeeOwnership checks whether the settlement owner's active character stands on or near a
 * tile that holds the settlement's ownership; without an active character it returns false.
 */
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers
{
    class EpicSettlementsController
    {
        public void DestroySettlement(EpicSettlement settlement)
        {
        }
        
        public void CaptureSettlement(EpicSettlement settlement, EpicPlayer player)
        {
        }
        
        public bool OwnerCanSeeOwnership(EpicSettlement settlement)
        {
            if (settlement.Owner.ActiveCharacter == null)
            {
                return false;
            }
            
            // A radius of 1 lets an ownership on an adjacent tile count too.
            return OwnershipGrid.Grid.Tiles[settlement.Owner.ActiveCharacter.TileId].GetNearbyTiles(1).Any(tile => tile.Ownerships.Contains(settlement.Ownership));
        }
    }
}
