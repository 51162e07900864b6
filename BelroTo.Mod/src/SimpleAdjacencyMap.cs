/*
 * Defines a two-node adjacency map: node 1 links to node 2, and node 2 links nowhere.
 */
using BelroTo.Common;
using BelroTo.Sdk;
using System.Collections.Generic;

namespace BelroTo.Mod
{
    public class SimpleAdjacencyMap : AdjacencyMap
    {

        public SimpleAdjacencyMap()
        {
            Map.Add(1, new List<int>() { 2 });
            Map.Add(2, new List<int>()); // Just like this, an empty list
        }
    }
}
