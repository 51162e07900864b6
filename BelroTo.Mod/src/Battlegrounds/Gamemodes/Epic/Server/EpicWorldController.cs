/*
 * Loads the Epic world state from the master server at startup and spawns new props and yields at
 * runtime. InitialLoad runs a fixed sequence of requests: server init, which also supplies the
 * auth token; item and prop id blocks; yields into yield-grid tiles; settlements into the server
 * controller and ownership; players; props per prop-grid tile; and wall drafts keyed by settlement
 * id. It finishes by switching AI-controlled characters on this server to AI control. Settlements
 * must load before wall drafts, which look them up by key, and players before the AI switch. The
 * spawn methods place an object on its grid first and then report its creation to the master
 * server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using BelroTo.Mod;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction.WallTool;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Server;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Mod.Utils;
using BelroTo.Sdk.Internals;
using static BelroTo.Sdk.Internals.Terrain;
using BelroTo.Sdk.Logging;
using BelroTo.Common;
using ControlledState = BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.ControlledState;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Server
{
    internal class EpicWorldController
    {
        private static EpicLogger Logger = new EpicLogger(typeof(EpicWorldController));
        public static int ServerTileId;
        public static Vector2 LeftBottomCorner;
        public static GridCoordinate LeftBottomTileCoordinate;
        public static GridCoordinate RightTopTileCoordinate;

        private EpicServerController _serverController;

        public EpicWorldController(EpicServerController server, bool preparation)
        {
            _serverController = server;
        }

        internal void Close(bool save = false)
        {
        }

        /// <summary>
        /// Saves every prop grid, skipping null entries.
        /// </summary>
        internal void InitialSave()
        {
            foreach (var propGrid in GridHelper.PropGrids)
            {
                propGrid?.SaveGrid();
            }
        }

        internal UInt32 InitialLoad(int frame = 0, bool development = false)
        {
            // In development the load contacts no master server and fills nothing. Both paths
            // return 0, which becomes the server controller's start seconds.
            if (development)
            {
                return 0;
            }

            // The response callback stores the first X-AUTH-TOKEN header value as the
            // master-server auth token, replacing the one set in EpicServerController's
            // constructor.
            var initDto = JsonConvert.DeserializeObject<EpicServerInitResultDto>(My.MasterServer.GetSyncString($"/api/GameServerInit/InitServer?host={ManualConfig.MyConfig.Host}&port={BelroTo.Port}",
                message => { My.MasterServer.AuthToken = message.Headers.GetValues("X-AUTH-TOKEN").FirstOrDefault(); }));

            Logger.Info($"Start server for tile: {initDto.TileId}");

            Logger.Info($"Received other tiles: {initDto.Servers.ToDebugString()}");
            Logger.Info("");

            // Seeds the id lists in the [next, end) pair layout that ObtainIdFromQuota expects,
            // with the same range of 1000. No yield block is seeded, so the first yield id is
            // fetched synchronously.
            var itemIdsQuota = Int64.Parse(My.MasterServer.GetSyncString("/api/Item/GetThousandsIdsQuota"));
            EpicServerController.Self.ItemsIds.Add(itemIdsQuota);
            EpicServerController.Self.ItemsIds.Add(itemIdsQuota + 1000);

            var propObjectIdsQuota = Int64.Parse(My.MasterServer.GetSyncString("/api/PropObject/GetIdsQuota"));
            EpicServerController.Self.PropsIds.Add(propObjectIdsQuota);
            EpicServerController.Self.PropsIds.Add(propObjectIdsQuota + 1000);

            var yieldDtos = JsonConvert.DeserializeObject<List<YieldDto>>(My.MasterServer.GetSyncString("api/yield/GetYieldsForServer"));
            foreach (var yieldDto in yieldDtos)
            {
                // Each yield's stored position becomes a grid transform, and the yield is filed
                // under the tile containing that transform's global origin.
                var transform = GridHelper.YieldGrid.GetEpicTransform(yieldDto.Position.Map());
                // The yield built below is kept on the yield grid's tile its position falls in.
                var tile = GridHelper.YieldGrid.GetTile(transform.GlobalOrigin);

                var yield = new EpicYield
                {
                    Id = yieldDto.Id,
                    Quality = yieldDto.Quality,
                    Position = transform,
                    Type = EpicTypesClasses.TypeById<YieldType>(yieldDto.TypeId)
                };
                tile.Yields.Add(yield);
            }

            Game.Message($"Yields created: {yieldDtos.Count}");

            var settlements = JsonConvert.DeserializeObject<List<SettlementDto>>(My.MasterServer.GetSyncString("api/Settlement/GetForServer"));
            foreach (var settlementDto in settlements)
            {
                // Dictionary.Add throws on a duplicate settlement id, so each id must arrive once.
                // The settlement's ownership is registered alongside it.
                var settlement = SettlementMapper.Map(settlementDto, true);
                EpicServerController.Self.Settlements.Add(settlement.Id, settlement);
                EpicControllers.Ownership.AddOwnership(settlement.Ownership);
            }

            Game.Message($"Settlements created: {settlements.Count}");

            // The bot-order and army-order converters let the polymorphic order DTOs inside player
            // data be deserialized.
            var playerDtos = JsonConvert.DeserializeObject<List<PlayerDto>>(My.MasterServer.GetSyncString("api/Players/GetForServer"),
                AbstractGenericDtoConverter.BotOrderConverter, AbstractGenericDtoConverter.ArmyOrderConverter);

            // Replaces the whole player dictionary. ToDictionary throws if two players share an
            // id.
            BelroTo.EpicMode.Server.Players = playerDtos.ToDictionary(dto => dto.Id, dto => PlayerMapper.Map(dto, true));

            foreach (var propGrid in GridHelper.PropGrids)
            {
                foreach (var propGridTile in propGrid.Tiles)
                {
                    // A tile is skipped only when frame is positive and its center falls outside
                    // the square from -frame to frame. With frame 700, a center of (800, 0) is
                    // skipped, while frame 0 loads every tile.
                    if ((frame > 0) && (propGridTile.TileCenter.X < -frame || propGridTile.TileCenter.X > frame || propGridTile.TileCenter.Y < -frame || propGridTile.TileCenter.Y > frame))
                    {
                        continue;
                    }

                    Game.Message($"TileCenter: {propGridTile.TileCenter}");

                    // One blocking request per tile, identified by tile id and grid id.
                    var response = My.MasterServer.GetSyncString($"api/propobject/GetPropsForTile/{propGridTile.TileId}?gridId={propGrid.Id}");
                    List<PropObjectDto> propDtos = JsonConvert.DeserializeObject<List<PropObjectDto>>(response, AbstractGenericDtoConverter.PropLogicConverter);
                    // Tracks the highest version among the tile's props and stores it on the tile
                    // after the loop. An empty tile ends with version 0.
                    int propVersion = 0;
                    foreach (var propDto in propDtos)
                    {
                        var tr = propGrid.GetEpicTransform(propDto.Position.Map());
                        tr.Rotation = propDto.Rotation.Map();

                        // The cell object is taken from the tile's pool by the prop's local id,
                        // then filled from the DTO.
                        var obj = propGridTile.Props.ObtainObject(propDto.LocalId, true);
                        obj.Position = tr;
                        obj.PropType = EpicTypesClasses.TypeById<PropType>(propDto.TypeId);
                        obj.ModelId = (byte) propDto.ModelIndex;
                        obj.Version = propDto.Version;
                        obj.Quality = propDto.Quality;
                        obj.IsUsed = propDto.Exists;

                        if (obj.Version > propVersion)
                        {
                            propVersion = obj.Version;
                        }

                        // Props the master server reports as not existing are returned to the
                        // tile's pool with FreeObject.
                        if (!obj.IsUsed)
                        {
                            propGridTile.Props.FreeObject(obj);
                        }

                        if (propDto.PropLogic != null)
                        {
                            obj.Prop = propDto.PropLogic.Dto.Map(obj);
                        }

                        obj.CreatePropsPhysics();
                    }

                    propGridTile.Version = propVersion;

                    Game.Message($"Props created: {propDtos.Count}");
                }
            }

            var wallDraftsDtos = JsonConvert.DeserializeObject<Dictionary<long, WallDraftDto>>(My.MasterServer.GetSyncString("api/Walls/GetForServer"));
            foreach (var wallDraftPair in wallDraftsDtos)
            {
                // The indexer throws KeyNotFoundException for a wall draft whose settlement was
                // not loaded above. Ownership parameters are calculated only after the mapped
                // draft is assigned.
                var settlement = EpicServerController.Self.Settlements[wallDraftPair.Key];
                EpicServerController.Self.Settlements[wallDraftPair.Key].WallDraft = WallDraftMapper.Map(wallDraftPair.Value);
                settlement.WallDraft.CalculateOwnershipParameters(settlement);
            }

            // Covers characters from every player's family that are on this server and in the Ai
            // controlled state.
            foreach (var epicCharacter in BelroTo.EpicMode.Server.Players.Values.SelectMany(player => player.Family).Where(character => character.IsOnThisServer && character.ControlledState == ControlledState.Ai))
            {
                epicCharacter.SwitchToAiControl();
            }

            Game.Message("Loading finished");

            return 0;
        }

        public PropGridCellObject SpawnProp(PropType type, byte quality, Transform position, EpicCharacter constructor = null, bool masterSync = false)
        {
            // Chooses the model through the type's RandomModelIndex.
            return SpawnProp(type, type.RandomModelIndex, quality, position, constructor, masterSync);
        }

        public PropGridCellObject SpawnProp(PropType type, byte modelIndex, byte quality, Transform position, EpicCharacter constructor = null, bool masterSync = false)
        {
            // The prop goes onto its type's grid, gets logic built for the given constructor, and
            // is updated. Only after that is its creation recorded as a transaction, and the
            // commit passes masterSync through.
            var obj = type.Grid.AddProp(type, modelIndex, position);
            EpicConstructingController.ConstructPropLogic(constructor, obj);

            obj.UpdateProp();

            var controller = EpicControllers.Transactions;
            controller.CreateProp(obj);
            controller.Commit(masterSync);
            return obj;
        }

        public void SpawnYield(YieldType type, byte quality, Vector3 position, bool masterSync = false)
        {
            var grid = GridHelper.YieldGrid;
            var tr = grid.GetEpicTransform(position);

            var yield = new EpicYield
            {
                Id = EpicServerController.Self.ObtainYieldId(),
                Position = tr,
                Type = type,
                Quality = quality
            };
            grid.GetTile(position).Yields.Add(yield);

            // The DTO carries the tile id from the grid transform, together with the raw position.
            var yieldDto = new YieldDto
            {
                Id = yield.Id,
                TileId = tr.TileId,
                Quality = quality,
                Position = position.Map(),
                TypeId = type.Id
            };

            // masterSync makes the yield creation a blocking post; otherwise it is serialized and
            // posted without waiting.
            if (masterSync)
            {
                My.MasterServer.PostSync("api/yield/CreateYield", JsonConvert.SerializeObject(yieldDto));
            }
            else
            {
                My.MasterServer.SerializeAndPost("api/yield/CreateYield", yieldDto);
            }
        }
    }
}
