/*
 * Asset entry that stores a creature as a Guid and looks it up through Assets whenever Name or
 * Creature is read. Only the Guid field is serialised; the Asset setter replaces it from a
 * Creature asset.
 */
using System;
using Newtonsoft.Json;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public class MovieActorCreature : IAssetEntry
    {
        /// <summary>
        /// True once any creature Guid has been set; Guid.Empty is the unset default.
        /// </summary>
        public bool IsSkeleton { get { return CreatureGuid != Guid.Empty; } } 
                
        public Guid CreatureGuid = Guid.Empty;

        public MovieActorCreature()
        {
            
        }

        public MovieActorCreature(string path)
        {
            CreatureGuid = Assets.Get<Creature>(path).Guid;
        }

        [JsonIgnore]
        public string Name { get { return Helper.CleanPath(Assets.Get<Creature>(CreatureGuid)); } }
        [JsonIgnore]
        public Type AssetType { get { return typeof(Creature); } }
        [JsonIgnore]
        public Asset Asset
        {
            set { CreatureGuid = (value as Creature).Guid; }
        }
        public IAssetEntry Clone()
        {
            // The single Guid field is a value type, so the copy is independent.
            return MemberwiseClone() as MovieActorCreature;
        }

        [JsonIgnore]
        public Creature Creature
        {
            get { return Assets.Get<Creature>(CreatureGuid); }
        }
    }
}
