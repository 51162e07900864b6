/*
 * Holds global rendering settings and assets for the hex map. Most asset fields stay null until
 * CreateHexagonModel builds the hexagon model from the given vertices and loads the remaining
 * meshes, materials and font. Callers read the static fields after that call.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Common;


namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic
{
    public static class TheEpicVariables
    {
        public static Model HexagonModel;
        public static Mesh TileMesh;
        public static Mesh TileMeshWireframe;

        public static Material TileMeshMaterial;
        public static Material TileFogOfWar;
        public static Material AreaMaterial;
        public static Material TileMeshMaterialWireframe;
        public static Material BorderMaterial;
        public static Font ScrollFont;
        public static Mesh ScrollMesh;

        public static Mesh Pointer;

        public static Material ScrollMaterial;
        public static Dictionary<int, uint> KingdomColors = new Dictionary<int, uint>();

        public static Vector2Int Offset = new Vector2Int(7500, 7500) - 500;

        public static uint MapAlpha = 0x05FFFFFF;
        public static float TerrainHeight = 0;
        public static float TileHeight = 0;
        public static float WaterHeight = 20;
        public static int HexSize = 200;
        public static float BuildingHeight = 00;
        /// <summary>
        /// Distance bounds for the three model LODs: 0-500, 500-1500 and 1500-25000.
        /// </summary>
        public static float[] TileLods = { 500, 1500, 25000 };
        public static double RightClickMs = 0.2;
        public static float RandomLineOffset = 50;

        public static void CreateHexagonModel(PointDto[] vertices)
        {
            var model = new Model();
            
            model.AddLod(new Vector2(0, TileLods[0]));
            model.AddLod(new Vector2(TileLods[0], TileLods[1]));
            model.AddLod(new Vector2(TileLods[1], TileLods[2]));
            // Logs the vertex count and coordinates before reordering.
            DebugMessage.List(vertices.Length);
            
            DebugMessage.List(vertices.Select(n => n.X+" "+n.Y).ToList().DebugString(","));
            
            // Rotates the vertex order to start at the third vertex, e.g. v0..v5 becomes
            // v2,v3,v4,v5,v0,v1; fewer than six vertices makes the indexing throw.
            vertices = new PointDto[] { vertices[2], vertices[3], vertices[4], vertices[5], vertices[0], vertices[1] };

            // Shifts every vertex by HexSize/2 in X and 2*HexSize/3 in Y; with HexSize 200 that is
            // 100 and about 133.3.
            var points = vertices.Select(x => new Vector2(x.X-HexSize/2f, x.Y-HexSize*2f/3f)).ToArray();
            var meshHexagonNormal = MarkersHelper.CreateHexagon(points);
            var meshHexagonWireframe = MarkersHelper.CreateHexagonWireframe(points);

            // Part 1 holds the wireframe and part 0 the filled tile; the GetMesh and GetMaterial
            // calls below read them back by those indices at LOD 0.
            model.AddPart(1, meshHexagonWireframe, AssetsHelper.Material("/mod/icons/Map/hexagonWireframe"));
            model.AddPart(0, meshHexagonNormal, AssetsHelper.Material("/mod/icons/Map/hexagonTile"));
            model.EndUpdate(ModelUpdateFlags.DontSortLod);

            HexagonModel = model;

            TileMesh = HexagonModel.GetMesh(0, 0);
            TileMeshWireframe = HexagonModel.GetMesh(1, 0);

            TileMeshMaterial = HexagonModel.GetMaterial(0, 0);
            TileFogOfWar = AssetsHelper.Material("/mod/icons/Map/hexagonFogOfWar");
            AreaMaterial = AssetsHelper.Material("/mod/icons/Map/hexagonArea");
            TileMeshMaterialWireframe = HexagonModel.GetMaterial(1, 0);


            ScrollFont = Assets.Get<Font>("/mod/ui/fonts/gondola/bold");
            ScrollMesh = AssetsHelper.Mesh("/mod/icons/chess_pieces_modular/chess_scroll");
            ScrollMaterial = AssetsHelper.Material("/mod/icons/player_land_signs/icon_scroll");
            BorderMaterial = AssetsHelper.Material("/mod/icons/Map/areaBorder");

            // TryGet lets the pointer mesh be absent, and a null result falls back to the arrow
            // mesh.
            Pointer = Assets.TryGet<Mesh>("/mod/icons/Map/pointer");
            if (Pointer == null)
            {
                Pointer = AssetsHelper.Mesh("/mod/adjustment/Arrow_Z/Arrow_Z");
            }
        }
    }
}
