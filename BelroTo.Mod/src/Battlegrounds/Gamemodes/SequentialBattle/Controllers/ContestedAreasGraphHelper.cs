/*
 * Builds a graph over the map's sequential battle points. Each capturable point becomes one
 * vertex, and its neighbour ids are read from adjacent_matrix.json in the current map's folder.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.SequentialBattle.Controllers
{
    class ContestedAreasGraphHelper
    {
        public Dictionary<int, List<int>> AdjacencyGraph { get; set; }
        public List<ContestedAreasGraphVertice> Vertices { get; set; }

        public ContestedAreasGraphHelper()
        {
            Vertices = new List<ContestedAreasGraphVertice>();
            // Any failure in reading or parsing the file is caught and ignored, which leaves
            // AdjacencyGraph null. The vertices are still created, all with AdjacentVertices null.
            try
            {
                AdjacencyGraph = JsonConvert.DeserializeObject<Dictionary<int, List<int>>>(
                    File.ReadAllText(BelroTo.GetMapPath($"{SuperKludge.MapName}/adjacent_matrix.json")));
            }
            catch
            {
            }
            foreach (var cap in BelroTo.SequentialBattle.CapturablePointsManager.SequentialBattlePoints)
            {
                var vertice = new ContestedAreasGraphVertice()
                {
                    Id = cap.Index,
                    Point = cap,
                };
                var outList = new List<int>();
                // Keys are point indexes, and a point missing from the file keeps AdjacentVertices
                // null. For example, {"1":[2,3]} gives the vertex with Id 1 the neighbours 2 and
                // 3.
                if (AdjacencyGraph != null && AdjacencyGraph.TryGetValue(vertice.Id, out outList))
                {
                    vertice.AdjacentVertices = outList;
                }
                Vertices.Add(vertice);
            }
        }
    }

    class ContestedAreasGraphVertice
    {
        public int Id { get; set; }
        public SequentialBattlePoint Point { get; set; }
        public List<int> AdjacentVertices { get; set; }
    }
}
