/*
 * Keeps map entities matched to the entity data held by TheEpic. MapEntities builds one dictionary
 * per entity kind, keyed by id, from the current DTO lists. It then routes each DTO update to the
 * entity holding that id, creates an entity for an unknown id, or drops one whose new data is
 * null. Each MapEntity keeps only its id, reads its data through SourceData, and registers with
 * the terrain hex map on construction and on each non-null update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common.Master.Dto.Epic;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.EpicClient.EpicSignalR;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GameEntities
{
    /// <summary>
    /// SourceData looks the DTO up by id on each read, while Data stays the object passed at
    /// construction.
    /// </summary>
    internal class HomeCastle : MapEntity
    {
        public HomeCastleDto Data;
        public static global::BelroTo.Sdk.Internals.Mesh _castle = AssetsHelper.Mesh("/mod/icons/settlements/icon_castle.1");

        public HomeCastle(HomeCastleDto data, EpicTerrainHexMap terrainHexMap)
            : base(data, terrainHexMap)
        {
            this.Data = data;
        }

        public override IMapEntity SourceData
        {
            get
            {
                return TheEpic.Entity<HomeCastleDto>(this.SourceId);
            }
        }
    }

    /// <summary>
    /// Follows the same pattern as HomeCastle for a TileClaimInProgressDto, with its own static
    /// mesh.
    /// </summary>
    internal class TileClaimInProgress : MapEntity
    {
        public TileClaimInProgressDto Data;
        public static global::BelroTo.Sdk.Internals.Mesh _castle = AssetsHelper.Mesh("/mod/icons/settlements/icon_camp.1");

        public TileClaimInProgress(TileClaimInProgressDto data, EpicTerrainHexMap terrainHexMap)
            : base(data, terrainHexMap)
        {
            this.Data = data;
        }

        public override IMapEntity SourceData
        {
            get
            {
                return TheEpic.Entity<TileClaimInProgressDto>(this.SourceId);
            }
        }
    }

    class MapEntities
    {
        public Dictionary<long, Army> _armies;
        public Dictionary<long, Peasant> _peasants;
        public Dictionary<long, Castle> _castles;
        public Dictionary<long, HomeCastle> _HomeCastles;
        public Dictionary<long, TileClaimInProgress> _TileClaimInProgress;
        public Dictionary<long, Battle> _Battles;
        public EpicTerrainHexMap _terrainHexMap;

        public MapEntities(EpicTerrainHexMap terrainHexMap)
        {
            this._armies = new Dictionary<long, Army>();
            this._peasants = new Dictionary<long, Peasant>();
            this._castles = new Dictionary<long, Castle>();
            this._HomeCastles = new Dictionary<long, HomeCastle>();
            this._TileClaimInProgress = new Dictionary<long, TileClaimInProgress>();
            this._Battles = new Dictionary<long, Battle>();
            this._terrainHexMap = terrainHexMap;
            this.SpawnIndividualEntity<ArmyDto, Army>(TheEpic.Entities<ArmyDto>(), this._armies);
            this.SpawnIndividualEntity<PeasantDto, Peasant>(TheEpic.Entities<PeasantDto>(), this._peasants);
            this.SpawnIndividualEntity<CastleDto, Castle>(TheEpic.Entities<CastleDto>(), this._castles);
            this.SpawnIndividualEntity<TileClaimInProgressDto, TileClaimInProgress>(TheEpic.Entities<TileClaimInProgressDto>(), this._TileClaimInProgress);
            this.SpawnIndividualEntity<BattleDto, Battle>(TheEpic.Entities<BattleDto>(), this._Battles);
            // Home castles come from the kingdom list, with one HomeCastleDto wrapped around each
            // KingdomDto.
            this.SpawnIndividualEntity<HomeCastleDto, HomeCastle>(TheEpic.Entities<KingdomDto>().Select<KingdomDto, HomeCastleDto>(x => new HomeCastleDto(x)).ToList<HomeCastleDto>(), this._HomeCastles);
            // Subscribed after every dictionary exists, because the handler reads them all.
            TheEpic.Self.Data.UpdatedDtoMapEntity += new EpicNetworkData.UpdatedDtoDelegate<IMapEntity>(this.Data_UpdatedDtoMapEntity);
        }

        /// <summary>
        /// Checks armies, peasants, castles, battles and claims in that order. The first match gets
        /// the update and leaves its dictionary when the data is null. An unknown id with null data
        /// is ignored; otherwise an entity of the DTO's runtime type is created, and any other type
        /// throws NotImplementedException.
        /// </summary>
        private void Data_UpdatedDtoMapEntity(long id, IMapEntity newelement, IMapEntity originalelement)
        {
            if (this._armies.ContainsKey(id))
            {
                this._armies[id].Data_UpdatedDtoMapEntity(id, newelement, originalelement);
                if (newelement == null)
                    this._armies.Remove(id);
            }
            else if (this._peasants.ContainsKey(id))
            {
                this._peasants[id].Data_UpdatedDtoMapEntity(id, newelement, originalelement);
                if (newelement == null)
                    this._peasants.Remove(id);
            }
            else if (this._castles.ContainsKey(id))
            {
                this._castles[id].Data_UpdatedDtoMapEntity(id, newelement, originalelement);
                if (newelement == null)
                    this._castles.Remove(id);
            }
            else if (this._Battles.ContainsKey(id))
            {
                this._Battles[id].Data_UpdatedDtoMapEntity(id, newelement, originalelement);
                if (newelement == null)
                    this._Battles.Remove(id);
            }
            else if (this._TileClaimInProgress.ContainsKey(id))
            {
                this._TileClaimInProgress[id].Data_UpdatedDtoMapEntity(id, newelement, originalelement);
                if (newelement == null)
                    this._TileClaimInProgress.Remove(id);
            }
            else
            {
                if (newelement == null)
                    return;
                if (newelement is ArmyDto)
                    this._armies[id] = new Army(newelement as ArmyDto, this._terrainHexMap);
                else if (newelement is PeasantDto)
                    this._peasants[id] = new Peasant(newelement as PeasantDto, this._terrainHexMap);
                else if (newelement is CastleDto)
                    this._castles[id] = new Castle(newelement as CastleDto, this._terrainHexMap);
                else if (newelement is BattleDto)
                    this._Battles[id] = new Battle(newelement as BattleDto, this._terrainHexMap);
                else if (newelement is TileClaimInProgressDto)
                    this._TileClaimInProgress[id] = new TileClaimInProgress(newelement as TileClaimInProgressDto, this._terrainHexMap);
                else
                    throw new NotImplementedException(newelement.ToString());
            }
        }

        /// <summary>
        /// An existing entity with the same id has its scene entity detached before it is replaced.
        /// TType needs a public constructor taking the DTO and an EpicTerrainHexMap, otherwise
        /// Activator.CreateInstance throws at run time.
        /// </summary>
        private void SpawnIndividualEntity<TDto, TType>(IList<TDto> sourceList, Dictionary<long, TType> sourceEntityList) where TDto : IMapEntity where TType : MapEntity
        {
            foreach (TDto dto in sourceList)
            {
                TType entity;
                if (sourceEntityList.TryGetValue(dto.Id, out entity))
                    entity.Remove();
                entity = (TType)Activator.CreateInstance(typeof(TType), dto, this._terrainHexMap);
                sourceEntityList[dto.Id] = entity;
            }
        }

        /// <summary>
        /// The army argument is not used; every army gets the same mesh.
        /// </summary>
        public static Mesh GetTroopMesh(ArmyDto army)
        {
            return Army._lightMesh;
        }
    }

    /// <summary>
    /// Keeps only the source id and reads everything else through SourceData, which HomeCastle and
    /// TileClaimInProgress implement as a lookup by that id.
    /// </summary>
    abstract class MapEntity
    {
        
        protected static Sdk.Internals.Mesh _ring = AssetsHelper.Mesh("/mod/icons/bases/base_small.1");
        public static Sdk.Internals.Material _material = AssetsHelper.Material("/mod/icons/chess");
        public long SourceId;
        protected EpicTerrainHexMap _terrainHexMap;
        public EpicMapGridHex RegisteredToTile;
        protected global::BelroTo.Sdk.Internals.Entity Entity;
        public abstract IMapEntity SourceData { get; }

        /// <summary>
        /// Read through SourceData on each access, so it reflects whatever that lookup returns at
        /// the time.
        /// </summary>
        public DiscretePointDto Coords => this.SourceData.Position;

        public uint EntityColor
        {
            get
            {
                // A kingdom id missing from KingdomColors leaves color at its default 0; in both
                // cases the colour is blended 30% toward white.
                TheEpicVariables.KingdomColors.TryGetValue((int)this.SourceData.KingdomId, out uint color);
                return new global::BelroTo.Sdk.Color(color).Lerp(global::BelroTo.Sdk.Color.White, 0.3f).Value;
            }
        }

        public List<global::BelroTo.Sdk.Internals.Vector3> VisualPosition = new List<global::BelroTo.Sdk.Internals.Vector3>();

        /// <summary>
        /// Registration runs in the base constructor, before the subclass constructor body, so
        /// subclass fields such as Data are still unset when the hex map receives the entity.
        /// </summary>
        public MapEntity(IMapEntity data, EpicTerrainHexMap terrainHexMap)
        {
            this.SourceId = data.Id;
            this._terrainHexMap = terrainHexMap;
            this._terrainHexMap.RegisterMapEntity(this);
        }

        /// <summary>
        /// Ignores other ids. Null data unregisters the entity from the hex map, and any other data
        /// registers it again, as the constructor does.
        /// </summary>
        public void Data_UpdatedDtoMapEntity(
          long id,
          IMapEntity element,
          IMapEntity originalElement)
        {
            if (id != this.SourceId)
                return;
            if (element == null)
                this._terrainHexMap.UnRegisterMapEntity(this);
            else
                this._terrainHexMap.RegisterMapEntity(this);
        }

        /// <summary>
        /// Detaches the scene entity by clearing its Scene. It does nothing when no scene entity is
        /// set and leaves the hex map registration as it is.
        /// </summary>
        public void Remove()
        {
            if (this.Entity == null)
                return;
            this.Entity.Scene = null;
        }
    }
}
