/*
 * Fixed adjacency for the castle raid, added after the base constructor has tried the JSON file;
 * if that file defines any key from 1 to 10, Map.Add throws ArgumentException.
 */
using System.Collections.Generic;

namespace BelroTo.Mod
{
    public class CastleAdjacencyMap : AdjacencyMap
    {
        public CastleAdjacencyMap()
        {
            Map.Add(1, new List<int>{3, 4});
            Map.Add(2, new List<int>());
            Map.Add(3, new List<int>{5, 6});
            Map.Add(4, new List<int>{6, 7});
            Map.Add(5, new List<int>{8});
            Map.Add(6, new List<int>{9});
            Map.Add(7, new List<int>{10});
            Map.Add(8, new List<int>{2});
            Map.Add(9, new List<int>{2, 8, 10});
            Map.Add(10, new List<int>{2});
        }
    }
}
