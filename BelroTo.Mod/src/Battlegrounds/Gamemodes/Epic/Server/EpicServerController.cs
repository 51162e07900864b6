/*
 * Runs the server side of the Epic game mode. The constructor loads the map's resource types,
 * builds the world, faction and controller objects, and hooks Update onto each battle frame.
 * InitialLoad fills the world from the master server and sets IsLoaded. From then on, Update polls
 * the master server for events and executes them. Item, prop and yield ids come from blocks the
 * master server grants, and each block is kept as a pair in ItemsIds, PropsIds or YieldIds.
 */
using System;
using System.Collections.Generic;
using BelroTo.Mod;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Events;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Utils;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Logging;
using BelroTo.Common;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Server
{
    internal class EpicServerController
    {
        public static EpicServerController Self;
        public static EpicLogger Logger = new EpicLogger(typeof(EpicServerController));
        private uint _startSeconds;
        private DateTime _startDate;

        /// <summary>
        /// Keyed by settlement id and filled during the world load. Wall drafts are attached
        /// afterwards by looking up these keys.
        /// </summary>
        public Dictionary<long, EpicSettlement> Settlements = new Dictionary<long, EpicSettlement>();
        public bool Preparation;

        public EpicTypesClasses Types;
        /// <summary>
        /// Each id list holds pairs of [next id, end of block). ObtainIdFromQuota takes from the
        /// front pair and appends pairs for new blocks.
        /// </summary>
        public List<long> ItemsIds = new List<long>();
        public List<long> PropsIds = new List<long>();
        public List<long> YieldIds = new List<long>();
        public ReusableList<EpicOwnership> Ownerships;
        public EpicWorldController WorldController;
        public bool IsLoaded;
        public EpicFactionController FactionController;

        private EpicControllers _controllers;
        private double _lastEventsUpdate = 0;

        private const double EventsUpdateInterval = 10;

        public EpicServerController(bool preparation = false)
        {
            // EpicWorldController reaches the id lists and Settlements through Self, so the most
            // recently constructed instance is the one it uses.
            Self = this;
            My.MasterServer.AuthToken = new SimpleAES().EncryptToString("UninitGS");
            // Resource types come from the current map's resources_export.json and are initiated
            // before the world controller is built.
            this.Types = EpicTypesClassesSetup.Load(BelroTo.GetMapPath(SuperKludge.MapName + "/Data/Grid/resources_export.json"));
            EpicTypesClassesSetup.Initiate(Types);
            Ownerships = new ReusableList<EpicOwnership>(500);
            this.Preparation = preparation;
            this.WorldController = new EpicWorldController(this, preparation);
            FactionController = new EpicFactionController();
            this._controllers = new EpicControllers();
            BattleEvent.BattleFrameStarted(this.Update);
            Logger.Info("Server controller initialized correctly");
        }

        private void Update(float time)
        {
            if (IsLoaded && !Preparation)
            {
                // The timestamp moves before the request is sent, so the next poll waits a full
                // interval whether or not the response has arrived.
                if (Engine.Time > _lastEventsUpdate + EventsUpdateInterval)
                {
                    _lastEventsUpdate = Engine.Time;
                    My.MasterServer.Get("api/Events/GetEpicEventsForServer", typeof(List<EpicEventDto>), task =>
                    {
                        foreach (var dto in (List<EpicEventDto>) task.Data)
                        {
                            EpicEventsExecutor.Execute(dto.Dto);
                        }
                    });
                }
            }
        }

        public void EpicShutDown()
        {
            WorldController.Close(true);

            BattleEvent.CleanBattleEnd();
            Engine.Log(LogType.Info, "shutdown!");
        }

        internal void Reset()
        {
            Vector2 leftBottomCorner = new Vector2(-7500f, -7500f);
        }

        internal void InitialSave()
        {
            WorldController.InitialSave();
        }

        internal void InitialLoad(bool development = false)
        {
            // Grids must be initialized before the world load reads them. The value 700 limits
            // prop loading to tiles whose centers lie within 700 of the origin on both axes.
            GridHelper.Initialize(false);
            _startSeconds = WorldController.InitialLoad(700, development);
            _startDate = DateTime.UtcNow;

            EpicControllers.ResourceSpawn.Start();
            // Setting IsLoaded last keeps Update from polling for events until the world data is
            // in place.
            IsLoaded = true;
            Profile.Message("starting at seconds: " + _startSeconds);
        }

        internal void Close()
        {
            // Agent positions are saved only while the current game is Epic. The world controller
            // is closed either way, without the save flag that EpicShutDown passes.
            if (BelroTo.Game is Epic)
            {
                foreach (var agent in BelroTo.EpicMode.Server.ActiveAgents)
                {
                    agent.SavePositionToDb();
                }
            }

            WorldController.Close();
        }

        internal EpicItem CreateNewItem(EpicItemType type, byte currentQuality, byte maxQuality)
        {
            return new EpicItem
            {
                Id = ObtainItemId(),
                Type = type,
                CurrentQuality = currentQuality,
                MaxQuality = maxQuality
            };
        }

        public long ObtainItemId()
        {
            return ObtainIdFromQuota(ItemsIds, "/api/Item/GetThousandsIdsQuota");
        }

        public long ObtainPropObjectId()
        {
            return ObtainIdFromQuota(PropsIds, "/api/PropObject/GetIdsQuota");
        }

        public long ObtainYieldId()
        {
            return ObtainIdFromQuota(YieldIds, "/api/Yield/GetIdsQuota", 100, 10);
        }

        /// <summary>
        /// Hands out ids from blocks. With [5000, 6000] it returns 5000 and leaves [5001, 6000].
        /// With [5999, 6000] it returns 5999 and drops the pair, so a block of range 1000 gives ids
        /// 5000 to 5999. When no pair is held, or the front pair's bounds are equal, it blocks on a
        /// synchronous request and appends [quota, quota + range).
        /// </summary>
        private static long ObtainIdFromQuota(List<long> list, string requestPath, long range = 1000, long diffToRequest = 100)
        {
            if (list.Count == 0 || list[0] == list[1])
            {
                var quota = Int64.Parse(My.MasterServer.GetSyncString(requestPath));
                list.Add(quota);
                list.Add(quota + range);
            }

            var retVal = list[0];
            var rightValue = list[1];

            // When exactly one pair is held and fewer than diffToRequest ids remain, the next
            // block is fetched asynchronously and appended on arrival. For example, [5901, 6000]
            // leaves 99, which is below 100.
            if (list.Count == 2 && rightValue - retVal < diffToRequest)
            {
                My.MasterServer.Get(requestPath, typeof(string), task =>
                {
                    var nextQuota = Int64.Parse((string) task.Data);
                    list.Add(nextQuota);
                    list.Add(nextQuota + range);
                });
            }

            // Dropping the used-up pair moves any prefetched pair to the front for the next call.
            if (retVal + 1 == rightValue)
            {
                list.RemoveAt(1);
                list.RemoveAt(0);
            }
            else
            {
                list[0] = retVal + 1;
            }

            return retVal;
        }
    }
}
