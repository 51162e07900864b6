/*
 * Limits which AI characters each client is told about to those within NetworkTileDistance tiles
 * of its own tile. When a player or a bot enters a new tile, the bots or players in range of the
 * old and new tiles are compared. Those only in the old set get a removal message and those only
 * in the new set get a full initial sync. For bot moves, players in both sets get an update.
 * OnBotTileSwitching also moves the bot between tile Characters lists and sets bot.TileId, which
 * is -1 before the first placement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid
{
    class BotGrid : AbstractGrid<EpicCharacter, BotGrid, BotGridTile>
    {
        /// <summary>
        /// Set by the constructor, so it holds the last BotGrid built; GridHelper.Initialize stores
        /// the same instance in GridHelper.BotGrid.
        /// </summary>
        public static BotGrid Grid = null;

        public const int NetworkTileDistance = 4;
        #region Base AbstractGrid overrides

        public BotGrid(sbyte id)
        {
            Grid = this;
            this.Id = id;
            // Both counts are read by GridTransform.PutNetmsg and GetFromNetmsg for every bot
            // transform sent on this grid.
            BitsTransformPosition = 14;
            BitsTransformRotation = 14;
        }

        protected override BotGridTile CreateTile(GridCoordinate coordinate)
        {
            return new BotGridTile(coordinate, this);
        }
        #endregion

        public void OnPlayerTileSwitching(Player player, int oldTileId, int newTileId)
        {
            Game.Message("on player tile switching");
            

            var newGridTile = Tiles[newTileId];

            // An oldTileId of -1 means the player had no tile yet, so every bot in the new radius
            // is synced. Example: old radius {A,B} and new radius {B,C}: A is removed, C is synced
            // and B gets nothing.
            var oldBots = oldTileId == -1 ? new List<EpicCharacter>() : GetElementsFromTilesInRadius(Tiles[oldTileId], NetworkTileDistance).ToList();
            var newBots = GetElementsFromTilesInRadius(newGridTile, NetworkTileDistance).ToList();

            var removeBots = oldBots.Except(newBots);
            var addBots = newBots.Except(oldBots);


            foreach(var bot in removeBots)
            {
                UncyncBotWithPlayer(bot, player);
            }

            foreach (var bot in addBots)
            {
                SyncBotWithPlayer(bot, player);
            }

        }


        public void OnBotTileSwitching(EpicCharacter bot, BotGridTile newTile)
        {
            List<Player> oldPlayers;
            // A TileId of -1 marks a bot that has not been placed yet, so there is no old tile to
            // leave and no player has to forget it.
            if (bot.TileId != -1)
            {
                var oldTile = GridHelper.BotGrid.Tiles[bot.TileId];
                oldTile.Characters.Remove(bot);
                oldPlayers = oldTile.GetPlayersInTileRadius(NetworkTileDistance).ToList();
            }
            else
            {
                oldPlayers = new List<Player>();
            }
            var newPlayer = newTile.GetPlayersInTileRadius(NetworkTileDistance).ToList();

            var removePlayers = oldPlayers.Except(newPlayer);
            // addPlayers is built into a list so that updatePlayers, the players in both radii, is
            // computed against a fixed set.
            var addPlayers = newPlayer.Except(oldPlayers).ToList();
            var updatePlayers = newPlayer.Except(addPlayers);

            // Removal runs before bot.TileId changes, so the message still carries the old tile
            // id.
            foreach (var player in removePlayers)
            {
                UncyncBotWithPlayer(bot, player);
            }

            var botTransform = new GridTransform(bot.Position, newTile.Grid.Id, newTile.TileId);

            foreach (var player in addPlayers)
            {
                SyncBotWithPlayer(bot, player, botTransform);
            }

            foreach (var player in updatePlayers)
            {
                UpdateBotWithPlayer(bot, player, botTransform);
            }

            newTile.Characters.Add(bot);
            bot.TileId = newTile.TileId;
        }

        /// <summary>
        /// Reads the bot's current tile, so bot.TileId must already index a placed tile; it is used
        /// when the player changes tile.
        /// </summary>
        private void SyncBotWithPlayer(EpicCharacter bot, Player player)
        {
            var tile = Tiles[bot.TileId];
            var modelId = ItemModels.CharacterModel.Id;
            var items = bot.UsedItems.Values.Select(item => item.Type.Item.MachineId).ToList();
            var transform = new GridTransform(bot.Position, tile.Grid.Id, tile.TileId);

            Game.Message("syncing bot with player");
            EpicNetworkBots.InitialBotSync.SendToClient(player, bot.Id, modelId, items, transform, bot.CurrentAiTask);

        }
        private void SyncBotWithPlayer(EpicCharacter bot, Player player, GridTransform pos)
        {
            var modelId = ItemModels.CharacterModel.Id;
            var items = bot.UsedItems.Values.Select(item => item.Type.Item.MachineId).ToList();

            EpicNetworkBots.InitialBotSync.SendToClient(player, bot.Id, modelId, items, pos, bot.CurrentAiTask);
        }

        private void UncyncBotWithPlayer(EpicCharacter bot, Player player)
        {

            EpicNetworkBots.BotRemove.SendToClient(player, bot.Id, bot.TileId);
        }

        private void UpdateBotWithPlayer(EpicCharacter bot, Player player, GridTransform pos)
        {
            EpicNetworkBots.BotUpdate.SendToClient(player, bot.Id, bot.CurrentAiTask, pos);
        }
        public void Update()
        {
        }
    }
}
