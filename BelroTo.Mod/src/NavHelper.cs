/*
 * Builds a navigation mesh from the world's terrain tiles and props, clipped to the polygon of the
 * map boundary trail, answers path queries on it, and draws debug meshes. BuildNavMesh calls
 * GetWorldGeometry, which gathers three-point triangles through AddTrianglesForTile and
 * AddTrianglesForProp and flattens them with Y and Z swapped for NavMesh.BuildNavMesh. ShowNavMesh
 * reads the built mesh back, swaps the axes back, reverses the winding and keeps the entity in
 * s_DebugNavMesh. HideNavMesh clears that entity before each rebuild or redraw.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Trail;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public static class NavHelper
    {
        /// <summary>
        /// Entity drawn by ShowNavMesh and cleared by HideNavMesh; paths from CreateDebugPath are
        /// not stored here.
        /// </summary>
        public static Entity s_DebugNavMesh;

        public static bool IsNavmeshValid()
        {
            return NavMesh.IsNavMeshValid();
        }

        public static bool FindPathToTarget(Vector3 start, Vector3 end, out Vector3[] path)
        {
            return NavMesh.FindPath(start, end, out path);
        }

        /// <summary>
        /// The defaults go to NavMesh.BuildNavMesh unchanged. If no boundary trail exists or no
        /// triangle lies inside it, nothing is built.
        /// </summary>
        public static void BuildNavMesh(float agentHeight = 2.0f, float agentRadius = 0.5f, float agentMaxClimb = 0.6f, float agentMaxSlope = 55.0f)
        {
            HideNavMesh();
            // Here tris receives the flat coordinate floats, nine per triangle, and verts the int
            // indices, in the order passed to NavMesh.BuildNavMesh below.
            GetWorldGeometry(out float[] tris, out int[] verts);
            if (tris == null || tris.Length == 0)
                return;

            NavMesh.BuildNavMesh(tris, verts, agentHeight, agentRadius, agentMaxClimb, agentMaxSlope);
        }

        public static void ShowNavMesh()
        {
            HideNavMesh();
            CreateDebugNavMesh();
        }

        public static void HideNavMesh()
        {
            if (s_DebugNavMesh != null)
                SuperKludge.ClearEntity(s_DebugNavMesh);
        }

        //Adds the terrain triangles of a tile to the list
        static void AddTrianglesForTile(Terrain terrain, Vector2Int tileCoord, List<List<Vector3>> list, Polygon map_area)
        {
            //maybe having these variables here isnt the best
            var off = terrain.Offset;
            // Samples form a res by res grid spaced tileSize / res apart, so with tileSize 100 and
            // res 4 they sit at offsets 0, 25, 50 and 75 from the tile's corner.
            var tileSize = terrain.TileSize;
            var tile = terrain.GetTile(tileCoord);
            var res = tile.Resolution;

            var verts = new List<List<Vector3>>();
            for (int y = 0; y < res; y++)
            {
                List<Vector3> row = new List<Vector3>();
                for (int x = 0; x < res; x++)
                {
                    // The outer index y steps along world X and the inner x along world Y; the
                    // tile height becomes Z.
                    Vector2Int sampleCoord = new Vector2Int(y, x);
                    float height = tile.GetHeight(sampleCoord);
                    float posX = tileCoord.X * tileSize + off.X + y * tileSize / res;
                    float posY = tileCoord.Y * tileSize + off.Y + x * tileSize / res;
                    row.Add(new Vector3(posX, posY, height));
                }
                verts.Add(row);
            }

            //all triangles are gonna be clockwise
            for (int y = 0; y < res - 1; y++)
            {
                for (int x = 0; x < res - 1; x++)
                {
                    // v0 to v3 are the corners of one grid cell; res samples per side give (res -
                    // 1) squared cells, two triangles each.
                    Vector3 v0 = verts[y][x];
                    Vector3 v1 = verts[y + 1][x];
                    Vector3 v2 = verts[y][x + 1];
                    Vector3 v3 = verts[y + 1][x + 1];

                    //base on is point inside an x len polygon, use actual mb coords in the polydefinition
                    if(map_area.IsPointInsidePolygon(v0.X,v0.Y))
                    {
                        // Only v0 is tested, so a cell whose first corner is inside the boundary
                        // is kept whole, even if other corners are outside.
                        list.Add(new List<Vector3> { v0, v2, v1 });
                        list.Add(new List<Vector3> { v1, v2, v3 });
                    }
                }
            }
        }

        //Adds a prop's triangles to the list (trees are skipped)
        static void AddTrianglesForProp(Prop prop, List<List<Vector3>> list, Polygon mapArea)
        {
            // Case-sensitive substring test on the prop's name, so a name such as Tree01 still
            // passes.
            if (Helper.Name(prop).Contains("tree"))
                return;
            var ent = prop.Entity;
            for (int i = 0; i < ent.ModelInstanceCount; i++)
            {
                var model = ent.GetModelInstanceModel(i);
                // Only index 0 of GetPartCount and GetMesh is read. Each group of three indices is
                // one triangle, so the index count is taken to be a multiple of three.
                for (int j = 0; j < model.GetPartCount(0); j++)
                {
                    var mesh = model.GetMesh(0, j);
                    for (int k = 0; k < mesh.Indices.Count; k += 3)
                    {
                        Vector3 v0 = prop.Position.ParentPos(mesh.Vertices[(int)mesh.Indices[k]].Position);
                        // As with terrain, only the first vertex decides whether the whole
                        // triangle is kept; the other two are mapped only after it passes.
                        if (mapArea.IsPointInsidePolygon(v0.X, v0.Y))
                        {
                            //for some reason navmesh needs all the triangles to be clockwise but .net uses anti clockwise default for that area
                            Vector3 v1 = prop.Position.ParentPos(mesh.Vertices[(int)mesh.Indices[k + 1]].Position);
                            Vector3 v2 = prop.Position.ParentPos(mesh.Vertices[(int)mesh.Indices[k + 2]].Position);
                            // Listing v2 before v1 flips the mesh's winding, matching the terrain
                            // triangles.
                            List<Vector3> tri = new List<Vector3> { v0, v2, v1 };
                            list.Add(tri);
                        }
                    }

                }
            }
        }

        static void CreateDebugNavMesh()
        {
            float[] triangles = null;
            uint[] indices = null;
            // Reads the built mesh back as flat x, y, z floats and triangle indices; with no mesh
            // built, nothing is drawn.
            NavMesh.GetNavMesh(ref triangles, ref indices);

            if (triangles == null || triangles.Length == 0)
                return;


            var colors = GuiColor.Colors;
            var color = colors[new System.Random().Next(colors.Count)];

            MeshVertex[] verts = new MeshVertex[triangles.Length / 3];
            Vector3 min, max;

            for (int i = 0; i < verts.Length; i++)
            {
                verts[i] = new MeshVertex();
                // Swaps the second and third components back, undoing the X, Z, Y order
                // GetWorldGeometry wrote: floats (1, 2, 3) become position (1, 3, 2).
                verts[i].Position = new Vector3(triangles[i * 3], triangles[i * 3 + 2], triangles[i * 3 + 1]);
            }

            //for some reason we have to switch the order of points in the triangle
            for (int i = 0; i < indices.Length; i += 3)
            {
                // Exchanging the second and third index of each triangle reverses its winding, so
                // triangle (0, 1, 2) is drawn as (0, 2, 1).
                var ind = indices[i + 1];
                indices[i + 1] = indices[i + 2];
                indices[i + 2] = ind;
            }


            // Bounding box over all vertices, starting from extreme values so the first vertex
            // sets both corners.
            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = new Vector3(float.MinValue, float.MinValue, float.MinValue);

            for (int i = 0; i < verts.Length; i++)
            {
                min.X = System.Math.Min(min.X, verts[i].Position.X);
                min.Y = System.Math.Min(min.Y, verts[i].Position.Y);
                min.Z = System.Math.Min(min.Z, verts[i].Position.Z);
                max.X = System.Math.Max(max.X, verts[i].Position.X);
                max.Y = System.Math.Max(max.Y, verts[i].Position.Y);
                max.Z = System.Math.Max(max.Z, verts[i].Position.Z);
            }


            var bounds = new BoundingVolume(min, max);
            var mesh = Mesh.CreateAndLoad(verts, indices, bounds);

            var model = new Model();
            // One level of detail with the range 0 to 100000, drawn with the wireframe material.
            model.AddLod(new Vector2(0, 100000));
            model.AddPart(0, mesh, Assets.Get<Material>("/mod/x-misc/wireframe"), uint.MaxValue);

            model.EndUpdate(ModelUpdateFlags.Default);

            var entity = new Entity() { Position = new Transform(new Vector3(0, 0, 0)) };
            entity.AddModelInstance(model, Transform.Identity);
            entity.EndUpdate(EntityUpdateFlags.Default);
            // Placed at the origin, since the vertices already hold coordinates built from world
            // positions, and added to the current world scene.
            entity.Scene = World.Scene;

            s_DebugNavMesh = entity;
        }

        public static void CreateDebugPath(Vector3[] path)
        {

            var colors = GuiColor.Colors;
            var color = colors[new System.Random().Next(colors.Count)];

            // Each segment becomes one triangle: its two endpoints plus its midpoint raised 0.75
            // along Vector3.Up. Indices are doubled so each triangle is also listed with reversed
            // winding and shows from both sides; a three-point path gives 6 vertices and 12
            // indices.
            MeshVertex[] verts = new MeshVertex[(path.Length - 1) * 3];
            uint[] indices = new uint[verts.Length * 2]; //the number of vertecies and we need to see from both sides

            for (int i = 0; i < path.Length - 1; i++)
            {
                verts[i * 3] = new MeshVertex();
                verts[i * 3].Position = path[i];

                indices[i * 3] = (uint)(i * 3);
                // Back-face copies fill the second half of indices, offset by verts.Length; for
                // segment 1 the front is 3, 4, 5 and the back 3, 5, 4.
                indices[verts.Length + i * 3] = (uint)(i * 3);


                verts[i * 3 + 1] = new MeshVertex();
                verts[i * 3 + 1].Position = path[i + 1];
                indices[i * 3 + 1] = (uint)(i * 3 + 1);
                indices[verts.Length + i * 3 + 1] = (uint)(i * 3 + 2);


                verts[i * 3 + 2] = new MeshVertex();
                verts[i * 3 + 2].Position = (path[i] + path[i + 1]) * 0.5f + Vector3.Up * 0.75f;
                indices[i * 3 + 2] = (uint)(i * 3 + 2);
                indices[verts.Length + i * 3 + 2] = (uint)(i * 3 + 1);

            }

            var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);

            for (int i = 0; i < verts.Length; i++)
            {
                min.X = System.Math.Min(min.X, verts[i].Position.X);
                min.Y = System.Math.Min(min.Y, verts[i].Position.Y);
                min.Z = System.Math.Min(min.Z, verts[i].Position.Z);
                max.X = System.Math.Max(max.X, verts[i].Position.X);
                max.Y = System.Math.Max(max.Y, verts[i].Position.Y);
                max.Z = System.Math.Max(max.Z, verts[i].Position.Z);
            }


            var bounds = new BoundingVolume(min, max);
            var mesh = Mesh.CreateAndLoad(verts, indices, bounds);

            var model = new Model();
            model.AddLod(new Vector2(0, 100000));
            model.AddPart(0, mesh, Assets.Get<Material>("core/default"), uint.MaxValue);

            model.EndUpdate(ModelUpdateFlags.Default);

            var entity = new Entity() { Position = new Transform(new Vector3(0, 0, 0)) };
            entity.AddModelInstance(model, Transform.Identity);
            entity.EndUpdate(EntityUpdateFlags.Default);
            // The entity is not kept, so HideNavMesh does not remove path drawings.
            entity.Scene = World.Scene;
        }

        /// <summary>
        /// verts receives nine floats per triangle and tris one index per corner; both stay null if
        /// no boundary trail is found.
        /// </summary>
        static void GetWorldGeometry(out float[] verts, out int[] tris)
        {
            verts = null;
            tris = null;
            var wmf_list = new List<List<Vector3>>();

            var terrain = World.Scene.Terrain;

            // The map area comes from the first trail named "mapboundry" or "mapboundary". If
            // neither trail exists, no geometry is returned.
            var boundary = TrailManager.Trails.FirstOrDefault(x => x.Name == "mapboundry" || x.Name == "mapboundary");
            if (boundary == null)
                return;
            // The boundary's points, read through x.p, form the clipping polygon for terrain and
            // prop triangles.
            var map_area = new Polygon(boundary.Points.Select(x => x.p).ToArray());


            #region Add Builtin Terrain triangles
            // Without terrain only props contribute; tiles the terrain lacks are skipped.
            if (terrain != null)
            {
                var numTiles = terrain.NumTiles;
                for (int x = 0; x < numTiles.X; x++)
                    for (int y = 0; y < numTiles.Y; y++)
                    {
                        var tileCoord = new Vector2Int(x, y);
                        if (!terrain.HasTile(tileCoord))
                            continue;
                        AddTrianglesForTile(terrain, tileCoord, wmf_list,map_area);
                    }
            }


            #endregion

            #region Add Builtin Props Triangles

            foreach (var prop in World.Props)
                if (prop.Blueprint.BodyCount > 0) // WHAT THE HELL WHY DO I HAVE TO CHECK THIS
                    AddTrianglesForProp(prop, wmf_list, map_area);

            #endregion

            #region Create vert structures from polygon

            // Triangle t fills verts[9t..9t+8] as X, Z, Y per corner and tris[3t..3t+2] with 3t,
            // 3t+1, 3t+2, so the index array simply counts up. Triangle 2 fills verts[18..26] and
            // sets tris[6..8] to 6, 7, 8.
            verts = new float[wmf_list.Count * 9];
            tris = new int[wmf_list.Count * 3];
            int k = 0;

            for (int triangle = 0; triangle < wmf_list.Count; triangle++)
            {
                tris[triangle * 3] = triangle * 3;
                verts[k++] = wmf_list[triangle][0].X;
                verts[k++] = wmf_list[triangle][0].Z;
                verts[k++] = wmf_list[triangle][0].Y;
                tris[triangle * 3 + 2] = triangle * 3 + 2;
                verts[k++] = wmf_list[triangle][1].X;
                verts[k++] = wmf_list[triangle][1].Z;
                verts[k++] = wmf_list[triangle][1].Y;
                tris[triangle * 3 + 1] = triangle * 3 + 1;
                verts[k++] = wmf_list[triangle][2].X;
                verts[k++] = wmf_list[triangle][2].Z;
                verts[k++] = wmf_list[triangle][2].Y;
            }

            #endregion
        }
        
    }
}
