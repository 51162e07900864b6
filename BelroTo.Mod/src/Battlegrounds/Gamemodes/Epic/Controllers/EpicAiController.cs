/*
 * Keeps one list of bot-controlled characters and drives them on either the dedicated server or a
 * client, picking the per-frame handler once when the controller is built. On the server, SpawnBot
 * and RemoveBot add bots to the list and to their bot-grid tile, then tell players within 5 tiles.
 * Each frame, the server advances the current order and task of every bot and moves it between
 * tiles as it walks. On a client, network messages call SpawnClientSideAgent,
 * UpdateClientSideAgent and RemoveClientSideAgent, which spawn engine agents and swap tasks. Both
 * sides must keep the list, the tile's Characters and the character's TileId in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using static BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction.EpicNetworkBots;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Logging;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers
{
    class EpicAiController
    {
        /// <summary>
        /// Shared by every instance of the controller.
        /// </summary>
        private static EpicLogger Logger = new EpicLogger(typeof(EpicAiController));
        /// <summary>
        /// On the server this holds the spawned bots that are updated each frame; on a client it
        /// holds the agents created from network messages, found by Id.
        /// </summary>
        private List<EpicCharacter> _botControlledAgents = new List<EpicCharacter>();

        public EpicAiController()
        {
            // Decided at construction only, so a controller serves one side for its whole life.
            if (Game.IsDedicatedServer)
            {
                BattleEvent.BattleFrameStarted(UpdateServer);
            }
            else
            {
                BattleEvent.BattleFrameStarted(UpdateClient);
            }
        }

        public void SpawnBot(EpicCharacter character)
        {
            Logger.Info("Spawning " + character.Name + " of " + character.Player.Name + " as bot");
            _botControlledAgents.Add(character);

            // The tile is found from the origin position, and its id is stored on the character so
            // that later removal can index Tiles directly instead of searching.
            var botCell = GridHelper.BotGrid.GetTile(character.PositionOrigin);
            botCell.Characters.Add(character);
            character.TileId = botCell.TileId;

            var agentModelId = ItemModels.CharacterModel.Id;


            // Machine ids of the bot's used items go to clients so the spawned agent can show its
            // equipment.
            var itemsId = character.UsedItems.Values.Select(item => item.Type.Item.MachineId).ToList();
            

            // Position is sent relative to grid and tile, so clients rebuild the global transform
            // themselves.
            var gridTransform = new GridTransform(character.Position, botCell.Grid.Id, botCell.TileId);

            // Only players within 5 tiles learn of the bot; RemoveBot uses the same radius.
            foreach (var player in botCell.GetPlayersInTileRadius(5))
            {
                Game.Message("Spawning bot");
                InitialBotSync.SendToClient(player, character.Id, agentModelId, itemsId, gridTransform, character.CurrentAiTask);
            }

            // Orders start after the sync, so clients receive the task the bot had before its
            // first order began.
            character.AiSettings.StartFromFirstOrder(character);
        }

        public void RemoveBot(EpicCharacter character)
        {
            Logger.Info("Remove bot " + character.Name + " of " + character.Player.Name);
            _botControlledAgents.Remove(character);
            // Relies on TileId being current, which Update keeps true through OnBotTileSwitching.
            var botCell = GridHelper.BotGrid.Tiles[character.TileId];
            botCell.Characters.Remove(character);

            foreach (var player in botCell.GetPlayersInTileRadius(5))
            {
                Game.Message($"BotRemove, id: {character.Id}tile: {botCell.TileId}");
                BotRemove.SendToClient(player, character.Id, botCell.TileId);
            }
        }

        private void UpdateServer(float time)
        {
            // List.ForEach throws if the list changes during the loop, so a bot's update must not
            // spawn or remove bots.
            _botControlledAgents.ForEach(bot => Update(bot, time));
        }

        private void UpdateClient(float time)
        {
            _botControlledAgents.ForEach(character => character.CurrentAiTask.UpdateClient(character));
        }

        /// <summary>
        /// A bot without an order is skipped. Per frame: update the order, run the task if it is
        /// still continuous, advance to the next order when this one is finished, then re-home the
        /// bot if it crossed a tile border.
        /// </summary>
        private void Update(EpicCharacter bot, float time)
        {
            if (bot.AiSettings.CurrentOrder == null)
            {
                return;
            }

            if (bot.CurrentAiTask.IsContinuous)
            {
                bot.AiSettings.CurrentOrder.Update(bot);

                // Updating the order can replace the task; a task that is not continuous was started
                // by the order, and the task or its controller updates the order when it is done.
                if (!bot.CurrentAiTask.IsContinuous)
                {
                    return;
                }
                
                bot.CurrentAiTask.UpdateServer(bot, time);

                // Checked after the task ran, so movement from this frame counts toward finishing
                // the order.
                if (bot.AiSettings.CurrentOrder.IsFinished(bot))
                {
                    bot.AiSettings.ExecuteNextOrder(bot);
                }

                // The tile is recomputed from the current transform; a bot still in its tile needs
                // no grid work.
                var updatedBotGrid = GridHelper.BotGrid.GetTile(bot.Transform);
                if (updatedBotGrid.TileId != bot.TileId)
                {
                    GridHelper.BotGrid.OnBotTileSwitching(bot, updatedBotGrid);
                }
            }
        }

        /// <summary>
        /// Builds a client-only character with no player, registers it in the tile given by the
        /// message, and spawns an engine fighter with the shared character model at the global
        /// transform.
        /// </summary>
        public void SpawnClientSideAgent(long id, int modelId, List<int> itemsIds, GridTransform position, Ai.Tasks.AbstractEpicAiTask task)
        {
            Logger.Info("Spawn bot at " + position + " with id " + id);
            var character = new EpicCharacter(null, "bot", position.GetGlobalTransform());
            character.Id = id;
            character.TileId = position.TileId;
            GridHelper.BotGrid.Tiles[character.TileId].Characters.Add(character);

            character.EngineAgent = SuperKludge.SpawnClientFighter(position.GetGlobalTransform());
            character.EngineAgent.Get<HumanAgentData>().CharacterModel = ItemModels.CharacterModel;

            character.EngineAgent.Get<HumanAgentData>().Spawn();

            _botControlledAgents.Add(character);
                
            // Clients get no orders; UpdateClient drives only this task.
            character.CurrentAiTask = task;
            
            Game.Message("----------------");
            Game.Message("Adding bot with id " + id);
            Game.Message("To tile " + character.TileId);
        }

        public void RemoveClientSideAgent(long id, int tileId)
        {
            Logger.Info("Remove bot with id: " + id);
            var tile = GridHelper.BotGrid.Tiles[tileId];
            
            Game.Message("---------------");
            Game.Message("Removing bot with id " + id);
            Game.Message("From tile " + tileId);
            
            // Single throws unless exactly one character with this id is in that tile, so the tile
            // id sent by the server must match where this client registered the bot.
            var character = tile.Characters.Single(character1 => character1.Id == id);

            RemoveClientSideAgentInternal(character, tile);
        }

        /// <summary>
        /// Uses the tile stored on the bot; RemoveAllBotsClientside relies on this overload.
        /// </summary>
        public void RemoveClientSideAgent(EpicCharacter bot)
        {
            var tile = GridHelper.BotGrid.Tiles[bot.TileId];
            RemoveClientSideAgentInternal(bot, tile);
        }
        
        public void UpdateClientSideAgent(long id, Ai.Tasks.AbstractEpicAiTask task, GridTransform position)
        {
            // First throws when no agent with this id was spawned on this client.
            var bot = _botControlledAgents.First(epicCharacter => epicCharacter.Id == id);

            // The old id is used for removal before TileId is overwritten; swapping these lines
            // would leave the bot in its old tile.
            if (bot.TileId != position.TileId)
            {
                BotGrid.Grid.Tiles[bot.TileId].Characters.Remove(bot);
                BotGrid.Grid.Tiles[position.TileId].Characters.Add(bot);
                bot.TileId = position.TileId;
            }

            var botPosition = position.GlobalOrigin;
            // The running task is cancelled before the new one replaces it; a bot with no task
            // skips the cancel.
            bot.CurrentAiTask?.CancelTaskOnClient(bot);
            bot.CurrentAiTask = task;

            // Position is snapped only when the drift is over 20 units; a bot 15 units off keeps
            // its local position.
            if (GeomHelper.GetDistance(bot.PositionOrigin, botPosition) > 20.0)
            {
                bot.Position = position.GetGlobalTransform();
            }
        }

        void RemoveClientSideAgentInternal(EpicCharacter bot, BotGridTile tile)
        {
            // The engine agent is removed first, then the character leaves both the tile and the
            // list.
            bot.EngineAgent.Get<HumanAgentData>().Remove();
            tile.Characters.Remove(bot);
            _botControlledAgents.Remove(bot);
        }

        public void RemoveAllBotsClientside()
        {
            // Iterates a copy because each removal shrinks the list.
            foreach (var bot in _botControlledAgents.ToList())
            {
                RemoveClientSideAgent(bot);
            }
        }
    }
}
