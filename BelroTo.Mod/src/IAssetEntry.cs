/*
 * Describes a named, typed asset entry whose Asset is write-only, plus a Clone method.
 */
using System;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public interface IAssetEntry
    {
        string Name
        {
            get;
        }

        Type AssetType
        {
            get;
        }

        Asset Asset
        {
            set;
        }

        IAssetEntry Clone();
    }
}
