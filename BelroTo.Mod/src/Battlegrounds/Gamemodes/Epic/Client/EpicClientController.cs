/*
 * Client-side state for the Epic gamemode. It loads item and resource type data, keeps lookup
 * tables of players, agents and items, and applies server sync messages: full player data, full
 * agent data, and item/resource diffs whose results are kept for a crafting summary. While
 * running, it hooks the battle frame to request props whenever the camera leaves its current tile,
 * and it logs players in through the master server. InitialLoad must run before
 * StartUpdatePropsVisibility because it builds CurrentTiles. A SynchronizePlayerData call with
 * currentPlayer true must come before SynchronizeAgentData, which reads MyPlayer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Mod.Utils;
using static BelroTo.Mod.Utils.MasterServer;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Logging;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client
{
    class EpicClientController
    {
        /// <summary>
        /// Points to the most recently constructed controller; the constructor assigns it.
        /// </summary>
        public static EpicClientController Self;
		public static long SelectedCharId { get; set; }
        public EpicLogger Logger = new EpicLogger(typeof(EpicClientController));

        public enum EpicClientState
        {
            NotSpawned,
            Spawned,
            InQuickMenu,
            Harvesting,
            Crafting,
            SelectingPlaceForConstruction,
            PlacingConstruction,
            Constructing,
            GuiPanelOpened,
            TestProjection,
            WallTool
        }


        private EpicControllers _controllers;
        private EpicClientState _state = EpicClientState.NotSpawned;
        public Dictionary<long, EpicCharacter> Agents;
        public List<PropGridTile> CurrentTiles;
        public EpicFactionController FactionController;
        public Dictionary<long, EpicItem> Items;
        public List<EpicItem> LastCraftedItems;
        public List<EpicResource> LastCraftedResources;
        public List<EpicItem> LastSpentItems;
        public List<EpicResource> LastSpentResources;
        public Dictionary<int, EpicOwnership> Ownerships;
        public Dictionary<int, EpicPlayer> Players;
        public PropsVisibilityUpdater PropVisibilityUpdater;
        public Dictionary<long, string> Settlements;
        public EpicCharacter MyCharacter;
        public EpicPlayer MyPlayer;
        public EpicTypesClasses Types;

        public EpicClientController()
        {
            Self = this;
            // Type data comes from the current map's resources_export.json and is passed to
            // Initiate before any entity dictionaries are created.
            Types = EpicTypesClassesSetup.Load(BelroTo.GetMapPath(SuperKludge.MapName + "/Data/Grid/resources_export.json"), false);
            EpicTypesClassesSetup.Initiate(Types);
            Items = new Dictionary<long, EpicItem>();
            Players = new Dictionary<int, EpicPlayer>();
            Agents = new Dictionary<long, EpicCharacter>();

            Ownerships = new Dictionary<int, EpicOwnership>();
            Settlements = new Dictionary<long, string>();
            FactionController = new EpicFactionController();

            // Assigned through the property rather than the field so the state change is also
            // shown as a game message.
            CurrentState = EpicClientState.NotSpawned;
            _controllers = new EpicControllers();
            Logger.Info("Client controller initialized correctly");
        }

        public EpicClientState CurrentState
        {
            get => _state;
            set
            {
                _state = value;
                Game.Message("Set state to " + _state);
            }
        }

        internal void InitialLoad()
        {
            GridHelper.Initialize(true);
            // Holds one slot per grid, all null at first; IsTileChanged treats a null first slot
            // as "no tile yet" and reports a change.
            CurrentTiles = new List<PropGridTile>(Enumerable.Repeat<PropGridTile>(null, GridHelper.Grids.Count));

            Logger.Info("Initial load was successful");
        }

        public void SynchronizePlayerData(int id, string name, bool currentPlayer, List<EpicWaypoint> waypoints,
            EpicFactionInfo faction, float serverTime)
        {
            Game.Message("SynchronizePlayerData  faction " + faction?.Id);
            Logger.Info($"Received player info, id: {id}, name: {name}, faction: {faction?.FactionName}, server time: {serverTime}");
            EpicPlayer localPlayer;
            // An existing entry is updated in place, so repeated syncs for the same id keep one
            // EpicPlayer object. A call with currentPlayer false leaves MyPlayer unchanged.
            if (Players.ContainsKey(id))
            {
                localPlayer = Players[id];
            }
            else
            {
                localPlayer = new EpicPlayer();
                Players.Add(id, localPlayer);
            }

            if (currentPlayer) MyPlayer = localPlayer;
            localPlayer.Id = id;
            localPlayer.Name = name;
            localPlayer.Waypoints = waypoints;
            localPlayer.Faction = faction;
        }

        public void SynchronizeAgentData(long agentId, string charName, int charHealth, List<EpicItem> allItems,
            List<long> selectedItems, List<EpicResource> allResources)
        {
            Logger.Info(
                $"Received agent data, agentId: {agentId}, name: {charName}, itemsCount:{allItems.Count}, resourcesCount = {allResources.Count}");
            // A character already exists here on a resync or character switch, so client-side bots
            // are removed before the new character is applied.
            if (MyCharacter != null)
            {
                EpicControllers.Ai.RemoveAllBotsClientside();
            }
            // Requires MyPlayer to be set; with no prior current-player sync this dereferences
            // null. A character with the same id is reused, otherwise one is added to the family.
            EpicCharacter character = MyPlayer.Family.FirstOrDefault(epicCharacter => epicCharacter.Id == agentId);
            if (character == null)
            {
                character = new EpicCharacter();
                MyPlayer.Family.Add(character);
            }

            character.Player = MyPlayer;
            character.Name = charName;
            character.Health = charHealth;
            character.Id = agentId;
            MyCharacter = character;
            // The indexer overwrites any earlier agent with this id instead of throwing on a
            // duplicate key.
            Agents[agentId] = character;
            foreach (EpicItem item in allItems)
            {
                // Remove-then-add makes the new item replace an old one with the same id; a plain
                // Add would throw on a duplicate key.
                if (Items.ContainsKey(item.Id)) Items.Remove(item.Id);
                Items.Add(item.Id, item);
            }

            character.SetItems(allItems);
            character.SetResources(allResources);
            // The equipped set is rebuilt from selectedItems, and ids not found in Items are
            // skipped.
            character.UsedItems.Clear();
            foreach (long itemId in selectedItems)
            {
                EpicItem item;
                if (Items.TryGetValue(itemId, out item))
                {
                    character.EquipItem(item);
                }
            }

            character.ControlledState = ControlledState.Player;
            CurrentState = EpicClientState.Spawned;
            // Once the character is spawned, the client asks the server for settlement names.
            EpicNetworkSettlement.RequestSettlementNamesClient.SendToServer();
        }

        public void SynchronizeAgentContents(long agentId, List<EpicItem> itemsToAdd, List<long> itemsToRemove,
            List<EpicResource> resourcesToAdd, List<EpicResource> resourcesToRemove)
        {
            Logger.Info(
                $"Received agent contents by diff, ItemsToAdd: {{{string.Join<EpicItem>(",", itemsToAdd)}}}, ItemsToRemove: [{ string.Join<long>(",", itemsToRemove)}],  ResourcesToAdd: {{{string.Join<EpicResource>(",", resourcesToAdd)}}}, ResourcesToRemove: {{{string.Join<EpicResource>(",", resourcesToRemove)}}}");
            // An agent id that was never synchronized makes the indexer throw KeyNotFoundException
            // before the null check runs.
            var character = Agents[agentId];
            if (character == null)
            {
                throw new Exception("My character is null");
            }

            // Fresh lists on every diff, so the crafting summary reflects only the latest diff.
            LastCraftedResources = new List<EpicResource>();
            LastSpentResources = new List<EpicResource>();
            LastCraftedItems = new List<EpicItem>();
            LastSpentItems = new List<EpicItem>();

            // Removals run first, and ids missing from Items are skipped without touching the
            // character.
            foreach (long itemId in itemsToRemove)
            {
                EpicItem spentItem;
                if (Items.TryGetValue(itemId, out spentItem))
                {
                    LastSpentItems.Add(spentItem);
                    Items.Remove(spentItem.Id);
                    character.RemoveItem(spentItem);
                }
            }

            // Additions run after removals, so an id that is both removed and added in one diff
            // ends up present.
            foreach (EpicItem item in itemsToAdd)
            {
                character.AddItem(item);
                LastCraftedItems.Add(item);
                if (Items.ContainsKey(item.Id)) Items.Remove(item.Id);
                Items.Add(item.Id, item);
            }

            resourcesToAdd.ForEach(delegate(EpicResource resource)
            {
                character.AddResource(resource);
                LastCraftedResources.Add(resource);
            });
            resourcesToRemove.ForEach(delegate(EpicResource resource)
            {
                character.RemoveResource(resource);
                LastSpentResources.Add(resource);
            });
        }

        /// <summary>
        /// Needs a diff to have been applied first, since the Last* lists start null. Example:
        /// crafted item Sword plus 3 Wood, spent 2 Iron gives "You successfully crafted SwordWood
        /// (3),spent Iron (2)", because the item and resource joins are appended without a
        /// separator.
        /// </summary>
        public string GetCraftingResultString()
        {
            StringBuilder builder = new StringBuilder("You successfully crafted ");
            builder.Append(string.Join(", ", LastCraftedItems.Select(entry => entry.Type.Name)));
            builder.Append(string.Join(", ", LastCraftedResources.Select(entry =>
                string.Concat(entry.Type.Name, " (",
                    entry.Quantity,")"))));
            builder.Append(",spent ");
            builder.Append(string.Join(", ", LastSpentItems.Select(entry => entry.Type.Name)));
            builder.Append(string.Join(", ", LastSpentResources.Select(entry =>
                string.Concat(entry.Type.Name, " (",
                    entry.Quantity,")"))));
            return builder.ToString();
        }

        #region map probs management

        internal void StartUpdatePropsVisibility()
        {
            // Passing true subscribes UpdatePropsVisibility to every battle frame, and
            // StopUpdatePropsVisibility passes false to unsubscribe.
            BattleEvent.BattleFrameStarted(this.UpdatePropsVisibility, true);
            this.PropVisibilityUpdater = new PropsVisibilityUpdater();
        }

        internal void StopUpdatePropsVisibility()
        {
            BattleEvent.BattleFrameStarted(this.UpdatePropsVisibility, false);
        }

        /// <summary>
        /// Runs each frame but sends requests only when IsTileChanged reports the camera has left
        /// the current tile.
        /// </summary>
        private void UpdatePropsVisibility(float time)
        {
            if (this.IsTileChanged())
            {
                // The tile id comes from the BigProps grid, and that same id is sent to every prop
                // grid.
                var tile = GridHelper.PropGrids[(int)PropGridType.BigProps].GetTile(Camera.ViewerPosition);
                var tileId = tile.TileId;
                Logger.Info($"Sending update request for tile {tileId}");
                foreach (var grid in GridHelper.PropGrids)
                {
                    grid.SendPropsRequestToServer(tileId);
                }

                // The ownership grid is also told that the player switched tiles.
                OwnershipGrid.Grid.OnPlayerTileSwitchClient();
            }
        }

        /// <summary>
        /// Returns true if current tile is outside of visibility grid
        /// </summary>
        private bool IsTileChanged()
        {
            PropGridTile tile = CurrentTiles[0];
            if (tile == null)
            {
                return true; // first initialization
            }

            // Only X and Y are checked, with a 20-unit margin. Example: for a tile spanning X
            // 0..100, a viewer at X 110 counts as unchanged and one at X 121 counts as changed.
            Vector3 min = tile.MinCorner;
            Vector3 max = tile.MaxCorner;
            return Camera.ViewerPosition.Translation.X < min.X - 20
                || Camera.ViewerPosition.Translation.X > max.X + 20
                || Camera.ViewerPosition.Translation.Y < min.Y - 20
                || Camera.ViewerPosition.Translation.Y > max.Y + 20;
        }

        #endregion

        /// <summary>
        /// Each non-null prop grid is saved before the frame handler is unsubscribed.
        /// </summary>
        internal void Close()
        {
            foreach (var grid in GridHelper.PropGrids.Where(grid => grid != null))
            {
                grid.SaveGrid();
            }

            StopUpdatePropsVisibility();
        }

        /// <summary>
        /// Posts the new player to SaveNewPlayer, and on success posts a login whose X-AUTH-TOKEN
        /// header becomes the master server's token. LoginPlayer is called right after the second
        /// post is issued, without waiting for its response.
        /// </summary>
        public void RegisterClient(string login, string password)
        {
            var gameplay = BelroTo.EpicMode.EpicClientGameplay;
            // Nothing is sent when no Epic client gameplay exists.
            if (gameplay == null)
            {
                return;
            }
            EpicPlayer player = new EpicPlayer
            {
                Name = login,
                PlayerPassword = password
            };
            My.Gamemode.MasterServer.Post("Api/Players/SaveNewPlayer", JsonConvert.SerializeObject(player), 
                task => { 
                    if (task.Response.IsSuccessStatusCode)
                    {
                        My.Gamemode.MasterServer.Post("Api/Login/GameClientLogin", JsonConvert.SerializeObject(player),
                            task2 => {
                                if (task2.Response.IsSuccessStatusCode)
                                {
                                    My.Gamemode.MasterServer.AuthToken = task2.Response.Headers.GetValues("X-AUTH-TOKEN").FirstOrDefault();
                                }
                            }, typeof(string));
                        LoginPlayer(login, password);
                    }
                }, typeof(string));
        }

        public void LoginClient(string login, string password)
        {
            var gameplay = BelroTo.EpicMode.EpicClientGameplay;
            if (gameplay == null)
            {
                return;
            }
            EpicPlayer player = new EpicPlayer
            {
                Name = login,
                PlayerPassword = password
            };
            // The auth token is stored from the X-AUTH-TOKEN header only if the login succeeds and
            // headers are present.
            My.Gamemode.MasterServer.Post("Api/Login/GameClientLogin", JsonConvert.SerializeObject(player),
                task2 =>
                {
                    if (task2.Response.IsSuccessStatusCode && task2.Response.Headers != null)
                    {
                        My.Gamemode.MasterServer.AuthToken = task2.Response.Headers.GetValues("X-AUTH-TOKEN").FirstOrDefault();
                    }
                }, typeof(string));
            // Called outside the callback, so it runs as soon as the post is issued, whatever the
            // login result is.
            LoginPlayer(login, password);
        }

        /// <summary>
        /// Writes epicLogin.cfg in the working directory, then sends the name and password to the
        /// game server.
        /// </summary>
        internal void LoginPlayer(string name, string password)
        {
            // Only the name is kept; the password is not stored.
            File.WriteAllText("epicLogin.cfg", JsonConvert.SerializeObject(new System.Tuple<string, string>(name, null)));
            EpicNetworkMessages.RegisterEpicPlayer.SendToServer(name, password, false);
        }
    }
}
