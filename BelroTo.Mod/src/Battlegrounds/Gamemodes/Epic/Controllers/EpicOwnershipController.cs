/*
 * Places ownership polygons on the grid tiles they cover and tells nearby players about them.
 * AddOwnership adds the ownership to each affected tile and sends one sync per distinct player
 * within 2 tiles, flagged owned when that player is the owner. OwnershipChanged compares the old
 * and new tile sets and touches only the tiles that differ. It sends a removal to players near the
 * old area and then a sync to players near the new one, so a player near both receives the removal
 * before the sync.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using static BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction.EpicNetworkOwnership;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers
{
    class EpicOwnershipController
    {
        public void AddOwnership(EpicOwnership ownership)
        {
            // Materialised once, because the tiles are used both for adding the ownership and for
            // finding players.
            var tiles = ownership.AffectedTiles().ToList();

            foreach (var tile in tiles)
            {
                tile.Ownerships.Add(ownership);
            }

            // Distinct keeps a player near several tiles from getting the same message twice.
            var receivingPlayers = tiles.SelectMany(tile => tile.GetPlayersInTileRadius(2)).Distinct();

            foreach (var receivingPlayer in receivingPlayers)
            {
                var owned = BelroTo.EpicMode.Server.GetEpicPlayer(receivingPlayer) == ownership.Player;
                SyncOwnership.SendToClient(receivingPlayer, owned, ownership.LocalId, ownership.Polygon);
            }
        }
        
        public void OwnershipChanged(EpicOwnership ownership, Polygon oldPolygon)
        {
            var previousTiles = OwnershipGrid.GetAffectedTiles(oldPolygon).ToList();
            var newTiles = ownership.AffectedTiles().ToList();

            // With old tiles {A,B} and new tiles {B,C}, C gains the ownership, A loses it, and B
            // is left unchanged.
            foreach (var newTile in newTiles.Except(previousTiles))
            {
                newTile.Ownerships.Add(ownership);
            }
            
            foreach (var oldTile in previousTiles.Except(newTiles))
            {
                oldTile.Ownerships.Remove(ownership);
            }
            
            foreach (var receivingPlayer in previousTiles.SelectMany(tile => tile.GetPlayersInTileRadius(2)).Distinct())
            {
                RemoveOwnership.SendToClient(receivingPlayer, ownership.LocalId);
            }
            
            foreach (var receivingPlayer in newTiles.SelectMany(tile => tile.GetPlayersInTileRadius(2)).Distinct())
            {
                var player = BelroTo.EpicMode.Server.GetEpicPlayer(receivingPlayer);
                // Here members of the owner's faction also count as owners, but a faction id of 0
                // never matches anyone.
                var owned = player == ownership.Player ||
                            (player.Faction != null &&
                            player.Faction.Id != 0 &&
                            player.Faction?.Id == ownership.Player.Faction?.Id);
                
                SyncOwnership.SendToClient(receivingPlayer, owned, ownership.LocalId, ownership.Polygon);
            }
        }
    }
}
