/*
 * Wraps one SDK asset as a leaf of the asset tree, taking its path, its runtime type, and the last
 * path segment as its display name.
 */
using System;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public class AssetManagerAsset : AssetManagerNode
    {
        #region Public Fields

        public Guid Guid;
        public Asset Object;
        public Type Type;

        #endregion Public Fields

        #region Public Constructors

        public AssetManagerAsset(Asset asset)
        {
            Object = asset;
            Path = asset.Path;
            Guid = Guid.Empty;
            // Type filters and folder Available lists compare against this runtime type.
            Type = asset.GetType();
            Name = Path.Split('/').Last();
        }

        #endregion Public Constructors

        /// <summary>
        /// Returning 1 sorts assets after folders, which return 0.
        /// </summary>
        public override int Order
        {
            get
            {
                return 1;
            }
        }

        public override string ToString()
        {
            return "ASSET> name:" + Name + ", path: " + Path + ", type: " + Type;
        }
    }
}
