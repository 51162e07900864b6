/*
 * Wraps a trail material as an asset entry by keeping only its Guid and resolving the Material
 * through Assets on each read. On a dedicated server, assignments record no Guid.
 */
using BelroTo.Sdk.Internals;
using System;


namespace BelroTo.Mod.Logic.Trail.TrailMesh
{
    public class TrailMaterial : TrailObject, IAssetEntry
    {
        public TrailMaterial()
        {
        }

        public TrailMaterial(Material material)
        {
            Asset = material;
        }

        /// <summary>
        /// Stores the resolved material's Guid; a client keeps the argument when no material is
        /// registered for it.
        /// </summary>
        public TrailMaterial(Guid guid) : this(Assets.Get<Material>(guid))
        {
            if (!Game.IsDedicatedServer && Guid == Guid.Empty)
                Guid = guid;
        }

        /// <summary>
        /// Looked up from the current Guid on each access, so the name follows later Asset
        /// assignments.
        /// </summary>
        public string Name => Helper.CleanPath(Assets.Get<Material>(Guid), false);

        public Type AssetType => typeof(Material);

        public Asset Asset
        {
            get => Assets.Get<Material>(Guid);
            set
            {
                // Values that are not a Material leave the previous Guid unchanged.
                if (!Game.IsDedicatedServer && value is Material material)
                {
                    Guid = material.Guid;
                }
            }
        }

        public IAssetEntry Clone()
        {
            // MemberwiseClone makes a shallow copy, so the clone carries the same Guid.
            return MemberwiseClone() as TrailMaterial;
        }
    }
}
