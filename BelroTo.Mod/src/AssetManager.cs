/*
 * Builds an in-memory folder tree from the asset paths returned by the SDK and serves filtered,
 * sorted views of it. The constructor gathers assets of eight types, creates the root folder "/"
 * first, then places each asset under the folder derived from its path, creating missing folders
 * up to the root. Every folder and asset is also kept in one flat list, and folder lookups scan
 * that list by path. GetElements, GetFolders and GetAssets read the type filter and search string
 * that SetFilter, ResetFilter and SetSearchString change, so one instance holds a single browsing
 * state.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public class AssetManager
    {
        #region Public Methods

        /// <summary>
        /// Lists the direct children of parent, or of the root folder when parent is null, and
        /// yields nothing when parent is an asset. Children are sorted by Order, which puts folders
        /// (0) before assets (1), and then by Name. A node is kept when the filter is empty or
        /// matches its type, and its search check passes. As an iterator, the method reads the
        /// filter and search string when the caller enumerates, not when it is called.
        /// </summary>
        public IEnumerable<AssetManagerNode> GetElements(AssetManagerNode parent = null)
        {
            if (parent == null)
            {
                foreach (AssetManagerNode node in _base.Children.OrderBy(t=>t.Order).ThenBy(t => t.Name))
                {
                    if ((_filter.Count == 0 || node.CheckType(_filter)) && node.CheckSearchString(_searchString))
                    {
                        yield return node;
                    }
                }
            }
            else
            {
                if (!(parent is AssetManagerFolder folder))
                {
                    yield break;
                }
                foreach (AssetManagerNode child in folder.Children.OrderBy(t=>t.Order).ThenBy(t => t.Name))
                {
                    if ((_filter.Count == 0 || child.CheckType(_filter)) && child.CheckSearchString(_searchString))
                    {
                        yield return child;
                    }
                }
            }
        }

        /// <summary>
        /// Narrows GetElements to folders, so the same sorting, type filter and search rules apply;
        /// GetAssets does the same for assets.
        /// </summary>
        public IEnumerable<AssetManagerFolder> GetFolders(AssetManagerNode parent = null)
        {
            foreach (AssetManagerNode child in GetElements(parent))
            {
                if (child is AssetManagerFolder)
                {
                    yield return child as AssetManagerFolder;
                }
            }
        }

        public IEnumerable<AssetManagerAsset> GetAssets(AssetManagerNode parent = null)
        {
            foreach (AssetManagerNode child in GetElements(parent))
            {
                if (child is AssetManagerAsset)
                {
                    yield return child as AssetManagerAsset;
                }
            }
        }

        #endregion Public Methods

        #region Public Fields

        public AssetManagerNode ActiveNode;

        #endregion Public Fields

        /// <summary>
        /// Flat list of every folder and asset in creation order. GetFolderByPath scans it
        /// linearly, so each insert costs time in proportion to the nodes already added.
        /// </summary>
        private List<AssetManagerNode> _assets = new List<AssetManagerNode>();

        private readonly Dictionary<AssetManagerNode, AssetManagerFolder> _folders =
            new Dictionary<AssetManagerNode, AssetManagerFolder>();

        private readonly List<global::System.Type> _filter = new List<global::System.Type>();
        private readonly AssetManagerFolder _base;

        private string _searchString;

        #region Public Constructors

        public AssetManager()
        {
            // Each step appends one asset type to the running array. Whatever the local names say,
            // the final array holds, in order, blueprints, meshes, materials, models, decals,
            // creatures, agent actions and textures, all fetched from the path "/".
            Blueprint[] blueprints = Assets.GetMany<Blueprint>("/");
            Asset[] assets = Assets.GetMany<Mesh>("/");
            Asset[] blueprintsAndAssets = blueprints.Concat((assets)).ToArray();
            assets = Assets.GetMany<Material>("/");
            Asset[] materials = blueprintsAndAssets.Concat((assets)).ToArray();
            assets = Assets.GetMany<Model>("/");
            Asset[] models = materials.Concat(assets).ToArray();
            assets = Assets.GetMany<Decal>("/");
            Asset[] decals = models.Concat(assets).ToArray();
            assets = Assets.GetMany<Creature>("/");
            Asset[] creatures = decals.Concat(assets).ToArray();
            assets = Assets.GetMany<AgentAction>("/");
            Asset[] actions = creatures.Concat(assets).ToArray();
            assets = Assets.GetMany<Texture>("/");
            Asset[] everything = actions.Concat(assets).ToArray();
            // The root is inserted before any asset. Upward folder searches then stop at this
            // folder instead of creating another root.
            _base = InsertFolderToStructure("/");

            foreach (Asset asset in everything)
            {
                // Null entries are skipped and never reach the tree.
                if (asset == null || asset.GetType() == null)
                {
                    continue;
                }
                var assetManagerAsset = new AssetManagerAsset(asset);
                InsertAssetToStructure(assetManagerAsset);
            }
        }

        #endregion Public Constructors

        private void InsertAssetToStructure(AssetManagerAsset asset)
        {
            // GetFolderByPath drops the file name itself, so for "/a/b/c" it looks for the folder
            // "/a/b/". A path with no slash maps to "/", the root.
            AssetManagerFolder folderByPath = GetFolderByPath(asset.Path);
            if (folderByPath == null)
            {
                folderByPath = InsertFolderToStructure(GetFolderPath(asset.Path));
            }
            // Add pushes the asset's type up through Parent into every ancestor's Available list.
            // The folder is already linked to its parent here, because InsertFolderToStructure
            // sets Parent before it returns.
            folderByPath.Add(asset);
            asset.Parent = folderByPath;

            _assets.Add(asset);
            _folders.Add(asset, asset.Parent);
        }

        private AssetManagerFolder InsertFolderToStructure(string folderPath)
        {
            // Only paths that end in "/" are accepted; any other input throws.
            if (!folderPath.EndsWith("/"))
            {
                throw new global::System.Exception("folderPath " + folderPath + " not ending in '/'");
            }

            var folder = new AssetManagerFolder();
            folder.Path = folderPath;
            // Name is the last non-empty segment. "/a/b/" splits into "", "a", "b" and "", and
            // reversing and skipping one gives "b". For "/" the name is empty.
            folder.Name = folderPath.Split('/').Reverse().Skip(1).ToList()[0];
            _assets.Add(folder);

            if (folderPath != "/")
            {
                // Strips the name and its trailing slash: "/a/b/" (length 5) minus "b" and one
                // more character leaves "/a/". Missing ancestors are created by recursion until an
                // existing folder is found, at the latest the root.
                string parentFolderPath = folderPath.Substring(0, folderPath.Length - folder.Name.Length - 1);
                AssetManagerFolder parentFolder = GetFolderByPath(parentFolderPath);
                if (parentFolder == null)
                {
                    parentFolder = InsertFolderToStructure(parentFolderPath);
                }
                parentFolder.Add(folder);
                _folders.Add(folder, parentFolder);
                folder.Parent = parentFolder;
            }

            return folder;
        }

        private string GetFolderPath(string inputPath)
        {
            // A path that already ends in "/" is treated as a folder and returned unchanged.
            // Otherwise the last segment is dropped, so "/a/b/c" becomes "/a/b/".
            if (inputPath.EndsWith("/"))
            {
                return inputPath;
            }
            return string.Join("/", inputPath.Split('/').Reverse().Skip(1).Reverse()) + "/";
        }

        private AssetManagerFolder GetFolderByPath(string inputPath)
        {
            string folderPath = GetFolderPath(inputPath);
            // Matches only the exact AssetManagerFolder type and the exact path string, and
            // returns the first hit or null.
            return _assets.FirstOrDefault(x => x.GetType() == typeof(AssetManagerFolder) && x.Path == folderPath) as AssetManagerFolder;
        }

        #region Public Methods

        public void SetSearchString(string searchString)
        {
            // Blank input is stored as null, which CheckSearchString treats as matching
            // everything.
            _searchString = string.IsNullOrWhiteSpace(searchString) ? null : searchString;
        }

        public void SetFilter(global::System.Type type, bool set)
        {
            // Adds the type when set is true and removes it when set is false, and a type is never
            // stored twice. CheckType matches assets by exact type equality, so a base type here
            // does not match its subclasses.
            if(_filter.Contains(type) && !set)
            {
                _filter.Remove(type);
            }
            if (!_filter.Contains(type) & set)
            {
                _filter.Add(type);
            }
        }

        public void ResetFilter()
        {
            // With the filter empty, GetElements lets every node through on type.
            _filter.Clear();
        }

        #endregion Public Methods
    }
}
