/*
 * Common base for folders and assets, holding a name, a path and a parent link. It answers the two
 * visibility tests the asset browser uses, type filter and search text. Each test branches on the
 * concrete subclass, and any other subclass makes it throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod
{
    public abstract class AssetManagerNode
    {
        public string Name;
        public string Path;
        public AssetManagerFolder Parent;

        public bool CheckType(List<Type> filter)
        {
            if (this is AssetManagerAsset asset)
            {
                return filter.Contains(asset.Type);
            }
            var folder = this as AssetManagerFolder;
            if (folder != null)
            {
                // A folder passes when any filtered type occurs somewhere in its subtree.
                return filter.Any(filterElement => folder.Available.Contains(filterElement));
            }
            throw new Exception();
        }

        public abstract int Order { get; }

        public bool CheckSearchString(string searchString)
        {
            if (string.IsNullOrWhiteSpace(searchString))
            {
                return true;
            }

            if (this is AssetManagerAsset asset)
            {
                return asset.Path.IndexOf(searchString,StringComparison.OrdinalIgnoreCase)>=0;
            }

            var folder = this as AssetManagerFolder;
            if (folder != null)
            {
                // Checked recursively, a folder matches only if some descendant asset's path
                // contains the text, so an empty folder fails any non-blank search.
                return folder.Children.Any(x => x.CheckSearchString(searchString));
            }
            throw new Exception();
        }
    }
}
