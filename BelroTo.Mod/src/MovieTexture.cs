/*
 * Asset entry that stores a texture as a Guid, resolving it through Assets for Name and Texture.
 * Only the Guid is serialised; the Asset setter replaces it from a Texture asset.
 */
using System;
using Newtonsoft.Json;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public class MovieTexture : IAssetEntry
    {
        public Guid TextureGuid;

        public MovieTexture()
        {
            
        }

        /// <summary>
        /// The path is resolved here; after that only the Guid is kept.
        /// </summary>
        public MovieTexture(string path)
        {
            TextureGuid = Assets.Get<Texture>(path).Guid;
        }

        [JsonIgnore]
        public string Name { get { return Helper.CleanPath(Assets.Get<Texture>(TextureGuid)); } }
        [JsonIgnore]
        public Type AssetType { get { return typeof(Texture); } }
        [JsonIgnore]
        public Asset Asset
        {
            set { TextureGuid = (value as Texture).Guid; }
        }

        [JsonIgnore]
        public Texture Texture
        {
            get { return Assets.Get<Texture>(TextureGuid); }
        }

        public IAssetEntry Clone()
        {
            // With one Guid field the shallow copy is independent.
            return MemberwiseClone() as MovieTexture;
        }
    }
}
