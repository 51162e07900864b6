/*
 * Fills the inherited Map so that each point id from 1 to 10 lists the point ids it links to.
 * Point 2 links to none, and both 9 and 10 lead to 2.
 */
using BelroTo.Common;
using System.Collections.Generic;

namespace BelroTo.Mod
{
    public class VillageAdjacencyMap : AdjacencyMap
    {
        public VillageAdjacencyMap()
        {
            Map.Add(1, new List<int> { 3, 4 });
            Map.Add(2, new List<int> {});
            Map.Add(3, new List<int> { 5, 6 });
            Map.Add(4, new List<int> { 7, 8 });
            Map.Add(5, new List<int> { 9 });
            Map.Add(6, new List<int> { 9, 7 });
            Map.Add(7, new List<int> { 10 });
            Map.Add(8, new List<int> { 10 });
            Map.Add(9, new List<int> { 2 });
            Map.Add(10, new List<int> { 2 });
        }
    }
}
