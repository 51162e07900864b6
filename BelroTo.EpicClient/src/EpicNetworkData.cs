using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Common.Master.Dto.Epic;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Mod;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic;
using BelroTo.Mod.Utils;
using BelroTo.Sdk.Internals;

namespace BelroTo.EpicClient.EpicSignalR
{
    // The namespace BelroTo.EpicClient.TheEpic would hide the mode's class of that name.
    using TheEpic = global::BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.TheEpic;

    /// <summary>
    /// The mode's data from the backend, asked through the master server client of the mod (its
    /// address comes from the mod's settings). Entities are kept per DTO type by id; the world is
    /// read again every few seconds and after each order, and every changed map entity is reported
    /// through UpdatedDtoMapEntity.
    /// </summary>
    internal class EpicNetworkData
    {
        public delegate void UpdatedDtoDelegate<T>(long id, T newEl, T origEl);

        public event UpdatedDtoDelegate<IMapEntity> UpdatedDtoMapEntity;

        private const string Api = "api/TheEpic/";
        private const double RefreshSeconds = 10;

        public bool Loaded;
        public EpicTickInfoDto TickInfo;
        public EpicInstanceDto MyInstance;
        public KingdomDto MyKingdom;
        public EpicPlayerWithPassphraseDto MyEpicPlayer;
        public EpicItemTreeDto EpicItemTree;

        private readonly Dictionary<Type, IDictionary> _entities = new Dictionary<Type, IDictionary>();
        private double _nextRefresh = double.MaxValue;

        private MasterServer Server => TheEpic.Self.MasterServer;

        /// <summary>
        /// Asks whether the player has joined the campaign; if not, the kingdom picker is shown.
        /// </summary>
        public void Register()
        {
            Server.Get(Api + "Register", typeof(EpicRegisterDto), task => Registered(task.Data as EpicRegisterDto), 3);
        }

        /// <summary>
        /// Joins the campaign in the given kingdom.
        /// </summary>
        public void Register(KingdomDto kingdom)
        {
            Server.SerializeAndPost(Api + "Register", kingdom, task => Registered(task.Data as EpicRegisterDto), typeof(EpicRegisterDto));
        }

        private void Registered(EpicRegisterDto response)
        {
            if (response == null)
            {
                DebugMessage.Error("The Epic: no answer to the sign-up");
                return;
            }

            MyInstance = response.EpicInstance;
            TickInfo = response.EpicTickInfo;

            if (!response.SignedUp)
            {
                TheEpic.Self.Gui.ShowKingdomPicker(response);
                return;
            }

            MyEpicPlayer = response.MyPlayer;
            Refresh();
            BattleEvent.BattleFrameStarted(RefreshOnTime, true);
        }

        private void RefreshOnTime(float time)
        {
            if (Engine.Time >= _nextRefresh)
                Refresh();
        }

        private void Refresh()
        {
            // No new request is sent until this one is answered.
            _nextRefresh = double.MaxValue;
            Server.Get(Api + "World", typeof(WorldSummaryDto), task => WorldLoaded(task.Data as WorldSummaryDto), 3);
        }

        private void WorldLoaded(WorldSummaryDto world)
        {
            _nextRefresh = Engine.Time + RefreshSeconds;
            if (world == null)
                return;

            var previousTickInfo = TickInfo;
            TickInfo = world.TickInfo;
            EpicItemTree = world.EpicItemTree;
            MyEpicPlayer = world.MyPlayer;

            foreach (var kingdom in world.Kingdoms)
                TheEpicVariables.KingdomColors[(int)kingdom.Id] = kingdom.Color;
            MyKingdom = world.Kingdoms.FirstOrDefault(x => x.Id == MyEpicPlayer.KingdomId);

            Store(world.Kingdoms, x => x.Id);
            Store(world.Kingdoms.Select(x => new HomeCastleDto(x)).ToList(), x => x.Id);
            Store(world.Players, x => x.Id);
            Store(world.TroopLoadout, x => x.Id);
            StoreTiles(world.Tiles);
            Store(world.Armies, x => x.Id);
            Store(world.Peasants, x => x.Id);
            Store(world.Castles, x => x.Id);
            Store(world.Battles, x => x.Id);
            Store(world.TileClaimInProgress, x => x.Id);

            if (!Loaded)
            {
                Loaded = true;
                TheEpic.Self.Actions.Init();
            }

            if (TickInfo != null && JsonConvert.SerializeObject(previousTickInfo) != JsonConvert.SerializeObject(TickInfo))
                TheEpic.Self.Actions.PauseCheckDisplay(0, TickInfo, previousTickInfo);
        }

        /// <summary>
        /// Replaces the entities of one type; each map entity that appeared, changed or went away
        /// is reported, a removed one with a null new element. Home castles follow the kingdoms
        /// and are not reported, since the map builds them once.
        /// </summary>
        private void Store<T>(IList<T> list, Func<T, long> id) where T : class
        {
            var old = GetDictionary<T>();
            var now = list.ToDictionary(id);
            _entities[typeof(T)] = now;

            if (!Loaded || UpdatedDtoMapEntity == null || !typeof(IMapEntity).IsAssignableFrom(typeof(T)) || typeof(T) == typeof(HomeCastleDto))
                return;

            foreach (var entity in now)
            {
                T orig;
                if (!old.TryGetValue(entity.Key, out orig) || JsonConvert.SerializeObject(orig) != JsonConvert.SerializeObject(entity.Value))
                    UpdatedDtoMapEntity(entity.Key, (IMapEntity)entity.Value, (IMapEntity)orig);
            }
            foreach (var entity in old.Where(x => !now.ContainsKey(x.Key)).ToList())
                UpdatedDtoMapEntity(entity.Key, null, (IMapEntity)entity.Value);
        }

        /// <summary>
        /// The hex map keeps the tile objects it was built from, so known tiles are updated in place.
        /// </summary>
        private void StoreTiles(IList<TileDto> tiles)
        {
            var old = GetDictionary<TileDto>();
            foreach (var tile in tiles)
            {
                TileDto known;
                if (old.TryGetValue(tile.Id, out known))
                    JsonConvert.PopulateObject(JsonConvert.SerializeObject(tile), known);
                else
                    old[tile.Id] = tile;
            }
            _entities[typeof(TileDto)] = (IDictionary)old;
        }

        /// <summary>
        /// The entities of one type by id; an interface type gathers every stored type that
        /// implements it.
        /// </summary>
        public IDictionary<long, T> GetDictionary<T>() where T : class
        {
            IDictionary stored;
            if (_entities.TryGetValue(typeof(T), out stored))
                return (IDictionary<long, T>)stored;

            var result = new Dictionary<long, T>();
            foreach (var kind in _entities.Where(x => typeof(T).IsAssignableFrom(x.Key)))
                foreach (DictionaryEntry entity in kind.Value)
                    result[(long)entity.Key] = (T)entity.Value;
            return result;
        }

        public T GetEntity<T>(long id) where T : class
        {
            T entity;
            return GetDictionary<T>().TryGetValue(id, out entity) ? entity : null;
        }

        #region orders

        public void SendUnits(List<IUnitEntity> units, TileDto start, List<DiscretePointDto> path)
        {
            Order("SendUnits", Movement(units.Select(x => x.Id), start, path));
        }

        public void TeleportUnitsCheat(List<IUnitEntity> units, TileDto start, List<DiscretePointDto> path)
        {
            Order("TeleportUnitsCheat", Movement(units.Select(x => x.Id), start, path));
        }

        public void ConvertTiles(List<PeasantDto> peasants, TileDto start, List<DiscretePointDto> path)
        {
            Order("ConvertTiles", Movement(peasants.Select(x => x.Id), start, path));
        }

        public void ClaimCastleArea(List<PeasantDto> peasants, TileDto start, List<DiscretePointDto> path)
        {
            Order("ClaimCastleArea", Movement(peasants.Select(x => x.Id), start, path));
        }

        public void AttackTile(List<ArmyDto> armies, TileDto start, List<DiscretePointDto> path)
        {
            Order("AttackTile", Movement(armies.Select(x => x.Id), start, path));
        }

        public void RecruitUnits(List<PeasantDto> peasants, TroopLoadoutDto loadout)
        {
            Order("RecruitUnits", new RecruitmentOrderDto(peasants, loadout));
        }

        public void UpdateTroopLoadout(TroopLoadoutDto loadout)
        {
            Order("UpdateTroopLoadout", loadout);
        }

        public void SetTroopPassphrase(string passphrase)
        {
            MyEpicPlayer.TroopPassPhrase = passphrase;
            Order("SetTroopPassphrase", passphrase);
        }

        public void GeneralPurposeCheat(int value, TileDto tile)
        {
            Order("GeneralPurposeCheat?value=" + value, tile);
        }

        /// <summary>
        /// One order for all the units: the path starts on the start tile, and an empty path stops
        /// them there.
        /// </summary>
        private static GroupMovementOrderDto Movement(IEnumerable<long> ids, TileDto start, List<DiscretePointDto> path)
        {
            return new GroupMovementOrderDto { Ids = ids.ToList(), MovementOrder = new MovementOrderDto(start.Position, path) };
        }

        private void Order(string order, object data)
        {
            Server.SerializeAndPost(Api + order, data, task =>
            {
                if (!task.Response.IsSuccessStatusCode)
                    DebugMessage.Error("The Epic: " + order + " failed (" + task.Response.StatusCode + ")");
                Refresh();
            });
        }

        #endregion
    }
}
