/*
 * Represents one folder of the asset tree. It keeps its child nodes in insertion order, along with
 * the distinct asset types found anywhere beneath it. Adding an asset records the asset's type
 * here and in every ancestor by walking Parent up to the root; adding a folder records no types.
 */
using System;
using System.Collections.Generic;

namespace BelroTo.Mod
{
    public class AssetManagerFolder : AssetManagerNode
    {
        public List<AssetManagerNode> Children = new List<AssetManagerNode>();
        public List<global::System.Type> Available = new List<global::System.Type>();

        public AssetManagerFolder()
        {
        }

        public override int Order
        {
            get
            {
                return 0;
            }
        }

        public override string ToString()
        {
            return "FOLDER> name:" + Name + ", path: " + Path + ", children: " + Children.Count+" available: "+string.Join(", ",Available);
        }

        public string ExtendedDescription()
        {
            return "FOLDER> name:" + Name + ", path: " + Path + ", children: " + string.Join(", ", Children); 
        }
        

        public void Add(AssetManagerNode child)
        {
            Children.Add(child);
            if(child is AssetManagerAsset asset)
            {
                SetFolderAvailability(asset.Type);
            }
        }

        /// <summary>
        /// The walk stops at the root, whose Parent is null. A type already present is not added
        /// twice, but the walk still continues upward.
        /// </summary>
        private void SetFolderAvailability(Type childType)
        {
            if (!Available.Contains(childType))
            {
                Available.Add(childType);
            }
           
            Parent?.SetFolderAvailability(childType);
        }
    }
}
