/*
 * Holds the per-piece data of a trail (start and end flags for the path and segment, segment
 * index, length, weight), and TrailDecal ties such a piece to a decal asset by its Guid.
 */
using System;
using BelroTo.Mod.Logic.Trail.TrailMesh;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Logic.Trail.TrailMesh
{
    public abstract class TrailObject
    {
        public Guid Guid;
        public bool IsPathStart;
        public bool IsPathEnd;
        public bool IsSegmentStart;
        public bool IsSegmentEnd;
        public int Segment;
        public float Length;
        public int Weight = 1;
    }

    public class TrailDecal : TrailObject, IAssetEntry
    {
        public TrailDecal(Decal decal)
        {
            this.Guid = decal.Guid;
        }

        public TrailDecal(Guid guid)
        {
            this.Guid = guid;
        }

        public TrailDecal()
        {
        }

        /// <summary>
        /// Looks up the decal asset by Guid on each read and returns its path through
        /// Helper.CleanPath.
        /// </summary>
        public string Name => Helper.CleanPath(Assets.Get<Sdk.Internals.Decal>(Guid), false);

        public Type AssetType => typeof(Decal);

        public Asset Asset
        {
            // Stores only the Guid of the assigned decal, not the asset itself.
            set { Guid = (value as Decal).Guid; }
        }

        public IAssetEntry Clone()
        {
            // MemberwiseClone makes a shallow copy, so the clone starts with the same Guid and
            // flags.
            return MemberwiseClone() as TrailDecal;
        }
    }
}
