/*
 * Lays out item unlock trees for display. EpicItemTreeNodeDto is the stored tree.
 * EpicItemTreeDesignNodeDto wraps each node with its parent, an Active flag and a Position path,
 * and lifts zero-cost grandchildren beside their parent while it is built. GetVisualElements
 * builds one design tree per dictionary root and splits OnlyOneChild roots into one tree per
 * child. It then gives each top-level tree a slot, has every node compute its path, and writes the
 * result as JSON.
 */
using Newtonsoft.Json;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Mod;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class EpicItemTreeNodeDto
    {
        public int PeasantCost;
        public ItemWeaponTypeEnum Type;
        public string ItemKey;
        public List<EpicItemTreeNodeDto> Children;
        public bool OnlyOneChild;
        public bool UnlockAllChildren;

        /// <summary>
        /// Yields this node, then each non-null descendant depth-first in list order, with parents
        /// before children.
        /// </summary>
        public IEnumerable<EpicItemTreeNodeDto> GetNestedElements()
        {
            yield return this;

            if (Children != null)
            {
                foreach (var child in Children)
                {
                    if (child != null)
                    {
                        foreach (var node in child.GetNestedElements())
                        {
                            yield return node;
                        }
                    }
                }
            }
        }
    }

    public class EpicItemTreeDesignNodeDto
    {
        /// <summary>
        /// Element and Parent are left out of JSON; the computed _hash, _parentHash, _childrenHash
        /// and item members stand in for them, using -1 where a reference is absent.
        /// </summary>
        [JsonIgnore]
        public EpicItemTreeNodeDto Element;
        [JsonIgnore]
        public EpicItemTreeDesignNodeDto Parent;
        public List<EpicItemTreeDesignNodeDto> Children;
        public List<int> Position;
        public bool Active;
        public bool Moved;

        public int _hash => Element?.GetHashCode() ?? -1;
        public int _parentHash => Parent?.Element?.GetHashCode() ?? -1;
        public List<int> _childrenHash => Children.Select(x => x.Element?.GetHashCode() ?? -1).ToList();
        public string item => Element?.ItemKey;

        /// <summary>
        /// Builds the subtree recursively. Active stays false when activeKeys is not given, and a
        /// root returns before the lifting step.
        /// </summary>
        public EpicItemTreeDesignNodeDto(EpicItemTreeNodeDto value, EpicItemTreeDesignNodeDto parent = null, HashSet<string> activeKeys = null)
        {
            Element = value;
            Parent = parent;
            Position = new List<int>();

            if (activeKeys != null)
            {
                Active = activeKeys.Contains(Element.ItemKey);
            }

            if (parent == null)
            {
                 Children = value.Children.Where(x=> x != null)
                    .Select(x => new EpicItemTreeDesignNodeDto(x, this, activeKeys))
                    .ToList();
                 return;
            }
            else
            {
                Children = value.Children.Where(x => x != null).ToList()
                   .Select(x => new EpicItemTreeDesignNodeDto(x, this, activeKeys))
                   .ToList();
            }

            // Count() is re-read on each pass, so appended nodes are visited too. Example: under
            // non-root A, child B (cost 5) with children C (cost 0) and D (cost 3) leaves A with
            // children B and C, while B keeps only D; C is marked Moved and its Parent stays B.
            for (int i = 0; i < Children.Count(); i++)
            {
                var child = Children[i];
               // Collects the nodes into a list first, so removing them from child.Children does not
               // break the query.
               var nodesWith0Cost = child.Children.Where(x => x.Element.PeasantCost == 0 && !x.Moved).ToList();
                // Moved nodes were already lifted by a child's own constructor, so they are
                // skipped here.
                if (nodesWith0Cost.Any())
                {
                    foreach (var node in nodesWith0Cost)
                    {
                        node.Moved = true;
                        node.Parent = child;
                        child.Children.Remove(node);
                        Children.Add(node);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a root-first index path. Each unmoved node on the way up adds its index in its
        /// parent's Children. A Moved node adds none, because it is absent from its recorded
        /// parent's list. The root's Position[0], its slot, closes the path, so every root must
        /// hold its slot before this runs; a root itself keeps just its slot. Example: slot 2,
        /// child index 1 and grandchild index 0 give [2, 1, 0]. Each call appends without clearing.
        /// </summary>
        public void SetPosition()
        {
            EpicItemTreeDesignNodeDto super = this;

            while (super.Parent != null)
            {
                if (super.Moved)
                {
                    super = super.Parent;
                    continue;
                }
                Position.Add(super.Parent.Children.IndexOf(super));
                super = super.Parent;
            }

            if (super != this)
            {
                Position.Add(super.Position[0]);
            }

            Position.Reverse();
        }
        
        /// <summary>
        /// Leaves Children and Position null; GetVisualElements fills them through an object
        /// initializer.
        /// </summary>
        public EpicItemTreeDesignNodeDto()
        {

        }

        public IEnumerable<EpicItemTreeDesignNodeDto> GetNestedElements()
        {
            yield return this;

            if (Children != null)
            {
                foreach (var child in Children)
                {
                    if (child != null)
                    {
                        foreach (var node in child.GetNestedElements())
                        {
                            yield return node;
                        }
                    }
                }
            }
        }
    }

    public class EpicItemTreeDto : Dictionary<ItemBlueprintType, EpicItemTreeNodeDto>
    {
      

        public void GetVisualElements(
            TroopLoadoutDto troop,
            out EpicItemTreeDesignNodeDto[] visualisationNodes
            )
        {
            var activeKeys = new HashSet<string>(troop.Presets);

            // Each OnlyOneChild root takes one slot per raw child instead of one slot for itself:
            // 3 roots, one of them with 4 children, give 3 + 4 - 1 = 6.
            visualisationNodes = new EpicItemTreeDesignNodeDto[Count + this.Where(x => x.Value.OnlyOneChild).SelectMany(n => n.Value.Children).Count() - this.Count(x=> x.Value.OnlyOneChild)];
            var slot = 0;
            foreach (var entry in this)
            {
                var rootNode = new EpicItemTreeDesignNodeDto(entry.Value, activeKeys: activeKeys);

                // Splits the root: each child becomes a top-level node with the root's Element and
                // Active flag but the child's own children, so the child itself is not shown.
                if (entry.Value.OnlyOneChild)
                {
                    foreach (var child in rootNode.Children)
                    {
                        var newNode = new EpicItemTreeDesignNodeDto
                        {
                            Active = rootNode.Active,
                            Children = child.Children,
                            Element = rootNode.Element,
                            Parent = null,
                            Position = new List<int>() { slot }
                        };

                        // Unmoved grandchildren now point at the new node, so SetPosition reaches
                        // its slot.
                        newNode.Children.Where(x=> !x.Moved).ToList().ForEach(x => x.Parent = newNode);

                        visualisationNodes[slot++] = newNode;

                        foreach (var node in newNode.GetNestedElements())
                        {
                            node.SetPosition();
                        }
                    }

                    continue;
                }
                rootNode.Position.Add(slot);
                visualisationNodes[slot++] = rootNode;

                foreach (var node in rootNode.GetNestedElements())
                {
                    node.SetPosition();
                }
            }
            

            // Writes the indented JSON to i.txt in the working directory, replacing any earlier
            // file; reference loops are skipped instead of raising an error.
            File.WriteAllText("i.txt",JsonConvert.SerializeObject(visualisationNodes, Formatting.Indented, new JsonSerializerSettings()
            {
                MaxDepth = 30, ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            }));
        }
    }
}
