/*
 * Static helpers used across the mod: collection and string utilities, color packing, asset
 * lookups, tinting and material swaps on entity models, ground and mouse raycasts, window
 * visibility, and the color rules for player-name indicators. The largest part builds terrain or
 * air "area markers". SetAreaMarker and SetAirMarker each clone a template prop's model and mesh,
 * then pull the outer rim of vertices onto the given corners. They fill the rim and the inner rows
 * by linear interpolation, hang a bottom ring a fixed height below the top, and recompute flat
 * normals. Both store the result in the shared AreaMarker dictionary under the caller's name, and
 * a later call with the same name replaces it. The GetRandom overloads and GetRandomValue share
 * one static Random, and LoopBreaker keeps a counter across calls until a call with 0 resets it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Mod.Movie;
using BelroTo.Mod.Systems;
using BelroTo.Mod.Systems.MainMenu;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    /// <summary>
    /// All static fields here are shared by every caller for the life of the process, so any state
    /// one caller leaves behind, such as markers, spawned agents or the loop counter, is seen by
    /// the next.
    /// </summary>
    internal static class Helper
    {
        public static int TestHash = 0;
        public static Agent FakeAgent = null;
        /// <summary>
        /// Holds the marker entities created by SetAreaMarker and SetAirMarker, keyed by the
        /// caller's name. Both methods share this one namespace, so an air marker and an area
        /// marker with the same name replace each other.
        /// </summary>
        public static Dictionary<string, Entity> AreaMarker = new Dictionary<string, Entity>();
        /// <summary>
        /// The default source for both GetRandom overloads and for GetRandomValue, so calls from
        /// anywhere advance the same sequence.
        /// </summary>
        private static Random _random = new Random();

        /// <summary>
        /// Returns the list's own ToString text followed by its elements in brackets, e.g. a
        /// List&lt;int&gt; holding 1 and 2 gives its type text then "[1,2]". A null list gives the
        /// fixed text instead of throwing.
        /// </summary>
        public static string DebugString<T>(this IList<T> list, string separator = ",")
        {
            if (list == null)
                return "cannot process";

            return list.ToString() + "[" + String.Join(separator, list) + "]";
        }

        /// <summary>
        /// Same layout as the list version but each entry is written key=value and joined by
        /// commas; a null dictionary yields an empty string.
        /// </summary>
        public static string DebugString<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
        {
            if (dictionary == null)
                return "";

            return dictionary.ToString() + "[" + String.Join(",", dictionary.Select((x => x.Key + "=" + x.Value)).ToArray()) + "]";
        }

        /// <summary>
        /// The single-element case returns before any random source is touched, so the shared
        /// Random is not advanced. An empty list gives default(T). Random.Next excludes its upper
        /// bound, so the index is always from 0 to Count-1. The list must not be null, because
        /// Count is read first.
        /// </summary>
        public static T GetRandom<T>(this IList<T> list, Random random = null)
        {
            if (list.Count == 1)
                return list[0];

            if (random == null)
                random = _random;

            if (list.Count == 0)
                return default(T);

            return list[random.Next(0, list.Count)];
        }

        public static string GetMappingName(MappedInputKey key)
        {
            return KeyBindingsScreen.GetKeyCodeString(key);
        }

        /// <summary>
        /// Picks a random ordinal from 0 to Count-1 and then walks the dictionary's enumeration to
        /// that position, so the cost is linear and the choice depends on enumeration order. With 3
        /// entries and a draw of 2, the third enumerated value is returned.
        /// </summary>
        public static TValueType GetRandom<TKey, TValueType>(this IDictionary<TKey, TValueType> dict, Random random = null)
        {
            if (random == null)
                random = _random;

            if (dict.Count == 0)
                return default(TValueType);

            int randomSelection = random.Next(0, dict.Count);
            var index = 0;
            foreach (var pair in dict)
            {
                if (index == randomSelection)
                    return pair.Value;
                index++;
            }
            return default(TValueType);
        }

        /// <summary>
        /// True only for 0 &lt;= index &lt; Count; for a list of 3, index 3 and index -1 both give
        /// false.
        /// </summary>
        public static bool ContainsIndex<T>(this IList<T> list, int index)
        {
            if (list.Count <= index) return false;
            if (index < 0) return false;
            return true;
        }

        /// <summary>
        /// Extension shorthand so a Guid resolves straight to a typed asset through Assets.TryGet.
        /// </summary>
        public static TAsset Asset<TAsset>(this Guid guid) where TAsset : Asset
        {
            return Assets.TryGet<TAsset>(guid);
        }

        /// <summary>
        /// On a miss the value is made with its parameterless constructor and stored, so later
        /// calls for the same key return that same instance. This lets callers write
        /// dict.AddOrGet(key).Add(item) for list-valued maps.
        /// </summary>
        public static TValue AddOrGet<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key)
            where TValue : new()
        {
            TValue value;
            if (!dict.TryGetValue(key, out value))
            {
                value = new TValue();
                dict[key] = value;
            }

            return value;
        }

        /// <summary>
        /// Returns null on a missing key instead of throwing KeyNotFoundException as the indexer
        /// would.
        /// </summary>
        public static TValue ValueOrNull<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key)
            where TValue : class
        {
            TValue value;
            if (!dict.TryGetValue(key, out value))
            {
                return default(TValue);
            }

            return value;
        }

        /// <summary>
        /// A hit returns the stored list itself, not a copy, so changes to it show through to the
        /// dictionary. A miss returns an empty sequence, so callers can enumerate without a key
        /// check.
        /// </summary>
        public static IEnumerable<TValue> AllValues<TKey, TValue>(this Dictionary<TKey, List<TValue>> dict, TKey key)
        {
            List<TValue> values;
            if (dict.TryGetValue(key, out values))
                return values;
            return Enumerable.Empty<TValue>();
        }

        /// <summary>
        /// Packs the channels as 0xAARRGGBB without masking, so each one must be 0-255 or its extra
        /// bits spill into the next channel. For example r=255, g=128, b=0 with the default a=255
        /// gives 0xFFFF8000. Shifting 255 left by 24 sets the int sign bit, and the uint cast keeps
        /// the bit pattern.
        /// </summary>
        public static uint ColorToUInt(int r, int g, int b, int a = 255)
        {
            return (uint)((a << 24) | (r << 16) | (g << 8) | (b << 0));
        }

        /// <summary>
        /// Expects channels in 0..1. Each is scaled by 255 and truncated, not rounded, so 0.5
        /// becomes 127.
        /// </summary>
        public static uint ColorToUInt(float r, float g, float b, float a = 1f)
        {
            return ColorToUInt((int)(r * 255f), (int)(g * 255f), (int)(b * 255f), (int)(a * 255f));
        }

        /// <summary>
        /// Regex.Escape turns * and ? into \* and \?, and the Replace calls turn those back into .*
        /// and a single dot. The pattern is anchored at both ends, so "tree*.prop" becomes
        /// ^tree.*\.prop$ and must match the whole input.
        /// </summary>
        public static Regex WildcardToRegex(this string pattern, bool caseSensitive = true)
        {
            string regexptn = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return new Regex(regexptn, caseSensitive ? RegexOptions.Compiled : (RegexOptions.Compiled | RegexOptions.IgnoreCase));
        }

        //returns the first point below the ground, stepping forward from the camera along its line of sight
        internal static Transform GetCameraGroundPoint(bool exactGroundPos = false, bool groundOnly = true)
        {
            // Starts at the camera and advances one unit along its forward axis on each pass, up
            // to 10000 passes. The first point whose Z is below the terrain height ends the
            // search. If exactGroundPos is set, that point is aligned to the ground first. If
            // nothing is found, the camera position itself is returned.
            Transform trNewSpawn = Camera.ViewerPosition;
            for (var i = 0; i <= 10000; i++)
            {
                if (trNewSpawn.Translation.Z <
                    TerrainHelper.GetGroundHeight(World.Scene, trNewSpawn.Translation,groundOnly))
                {
                    if (!exactGroundPos)
                        break;
                    trNewSpawn =
                        TransformHelper.GetAlignedToGround(trNewSpawn, groundOnly);
                    break;
                }
                trNewSpawn = trNewSpawn.TranslateForward(1);
                if (i == 10000)
                {
                    trNewSpawn = Camera.ViewerPosition;
                    break;
                }
            }
            return trNewSpawn;
        }

        /// <summary>
        /// Yields consecutive substrings of at most maxChunkSize characters, with the last one
        /// shorter, so "abcdefg" with 3 gives "abc", "def", "g". An empty string yields nothing. As
        /// an iterator, nothing runs until the result is enumerated.
        /// </summary>
        public static IEnumerable<string> ChunksUpto(string str, int maxChunkSize)
        {
            for (var i = 0; i < str.Length; i += maxChunkSize)
                yield return str.Substring(i, Math.Min(maxChunkSize, str.Length - i));
        }

        /// <summary>
        /// Flattens every part mesh of every LOD of every model instance into one list, in
        /// instance, LOD, part order.
        /// </summary>
        public static List<Mesh> GetAllMeshes(this Entity entity)
        {
            var meshes = new List<Mesh>();
            for (var index = 0; index < entity.ModelInstanceCount; index++)
            {
                var entityModel = entity.GetModelInstanceModel(index);
                for (var s = 0; s < entityModel.LodCount; s++)
                {
                    for (var i = 0; i < entityModel.GetPartCount(s); i++)
                    {
                        meshes.Add(entityModel.GetMesh(s, i));
                    }
                }
            }
            return meshes;
        }

        /// <summary>
        /// Visibility is all view-filter bits on or all off, with nothing in between.
        /// </summary>
        public static void SetVisible(this Entity entity, bool value)
        {
            if (value)
                entity.ViewFilterFlags = (ViewFilterFlags)~0u;
            else
                entity.ViewFilterFlags = (ViewFilterFlags)0;
        }

        /// <summary>
        /// Only the all-bits pattern written by SetVisible(true) counts as visible; any partial
        /// filter mask reads as not visible.
        /// </summary>
        public static bool IsVisible(this Entity entity)
        {
            return entity.ViewFilterFlags == (ViewFilterFlags)~0u;
        }

        /// <summary>
        /// Builds near and far blend ranges around the focus distance from half and a quarter of
        /// focalLength, and passes circleOfConfusion through unchanged. For focus 10 and focal
        /// length 4: nearCoc 2 and near 1 give startNear 8 and endNear 9; the far side gives
        /// startFar 12 and endFar 11, so the vector is (8, 9, 11, 12).
        /// </summary>
        public static void SetDepthOfField(this View view, float focusDistance, float focalLength, float circleOfConfusion)
        {
            var nearCoc = (float)(focalLength * .5);
            var near = (float)(nearCoc * .5);
            var startNear = focusDistance - nearCoc;
            var endNear = startNear + near;

            var farCoc = (float)(focalLength * .5);
            var far = (float)(farCoc * .5);
            var startFar = focusDistance + farCoc;
            var endFar = startFar - far;

            view.SetDepthOfField(new Vector4(startNear, endNear, endFar, startFar), circleOfConfusion);
        }

        public static string Path(this Prop prop)
        {
            return prop.Blueprint.Path;
        }

        /// <summary>
        /// Returns the last path segment of the blueprint path; the ?? turns a null result into an
        /// empty string.
        /// </summary>
        public static string Name(this Prop prop)
        {
            return System.IO.Path.GetFileName(prop.Blueprint.Path) ?? "";
        }

        /// <summary>
        /// While the game is a MoviePlayer, a bare new Entity is returned and no arrow is placed.
        /// Otherwise color and scale, including the defaults, are handed to PropsHelper together
        /// with the arrow prop path.
        /// </summary>
        internal static Entity ShowArrowAtPoint(string name, Transform position, uint? color = 0x00000000, float scale
            = -1f)
        {
            if(BelroTo.Game is MoviePlayer)
                return new Entity();

            return PropsHelper.SetArrowPosition(name, position, color, "/mod/adjustment/Arrow", scale);
        }

        /// <summary>
        /// Uses the text of the transform's translation as the arrow name, so the name depends only
        /// on the position.
        /// </summary>
        internal static Entity ShowArrowAtPoint(Transform position, uint? color = 0x00000000, float scale
            = -1f)
        {
            var pos = position.Translation;
            return ShowArrowAtPoint(pos.ToString(), position, color, scale);
        }


        /// <summary>
        /// Lifts the 2D point to the terrain height at that spot, logs it, and places the arrow
        /// through the Vector3 overload. The entity it returns is discarded.
        /// </summary>
        internal static void ShowArrowAtPoint(string v1, Vector2 p, uint? color = 0x00000000, float scale
            = -1f)
        {
            var groundPos = new Vector3(p.XY, TerrainHelper.GetGroundHeight(World.Scene, p.XYY));
            DebugMessage.Add("showing at " + groundPos);
            ShowArrowAtPoint(v1, groundPos, color, scale);
        }

        /// <summary>
        /// Wraps the point in an identity-rotation Transform and places the arrow directly through
        /// PropsHelper.
        /// </summary>
        public static Entity ShowArrowAtPoint(string name, Vector3 origin, uint? color = 0x00000000, float scale
            = -1f)
        {
            var position = new Transform(origin);
            return PropsHelper.SetArrowPosition(name, position, color, "/mod/adjustment/Arrow", scale);
        }

        /// <summary>
        /// Tints all model parts of the entity.
        /// for colors; its in the format 0xAARRGGBB
        /// alpha "-1" is ignored, else alpha replaces the alpha of the color. "0" means fully transparent, "255" fully opaque
        /// </summary>
        public static void SetColor(this Entity entity, uint color, int alpha = -1)
        {
            // Replaces only the top byte. For color 0x80FF0000 with alpha 255, the result is
            // 0xFFFF0000.
            if (alpha != -1)
                color = ((uint)alpha << 24) | (color & 0x00FFFFFF);

            for (var index = 0; index < entity.ModelInstanceCount; index++)
            {
                var entityModel = entity.GetModelInstanceModel(index);
                // A model flagged IsReference is swapped for the result of Assets.GetCopy, and
                // that copy is set on the entity before any tint is written. The tint therefore
                // lands on the instance this entity now holds.
                if (entityModel.IsReference)
                {
                    entityModel = Assets.GetCopy(entityModel);
                    entity.SetModelInstanceModel(index, entityModel);
                }
                for (var s = 0; s < entityModel.LodCount; s++)
                {
                    for (var i = 0; i < entityModel.GetPartCount(s); i++)
                    {
                        entityModel.SetTint(s, i, color);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the instance slot for modelId, applies the same copy-before-write step as
        /// SetColor to that one instance, and tints every part of every LOD. The color is used
        /// exactly as given, with no alpha override.
        /// </summary>
        public static void SetAttachmentColor(Agent agent, EntityModelId modelId, uint color)
        {
            var entityModel = agent.Entity.FindModelInstance(modelId);
            var entityModelId = agent.Entity.GetModelInstanceModel(entityModel);
            if (entityModelId.IsReference)
            {
                entityModelId = Assets.GetCopy(entityModelId);
                agent.Entity.SetModelInstanceModel(entityModel, entityModelId);
            }
            for (var s = 0; s < entityModelId.LodCount; s++)
            {
                for (var i = 0; i < entityModelId.GetPartCount(s); i++)
                {
                    entityModelId.SetTint(s, i, color);
                }
            }
        }

        /// <summary>
        /// Follows SetColor's loop and copy-before-write step, but assigns the material to every
        /// part instead of a tint.
        /// </summary>
        public static void SetMaterial(this Entity entity, Material material)
        {
            for (var index = 0; index < entity.ModelInstanceCount; index++)
            {
                var entityModel = entity.GetModelInstanceModel(index);
                if (entityModel.IsReference)
                {
                    entityModel = Assets.GetCopy(entityModel);
                    entity.SetModelInstanceModel(index, entityModel);
                }
                for (var s = 0; s < entityModel.LodCount; s++)
                {
                    for (var i = 0; i < entityModel.GetPartCount(s); i++)
                    {
                        entityModel.SetMaterial(s, i, material);
                    }
                }
            }
        }

        /// <summary>
        /// Uses a DataTable computed column to evaluate the text with ADO.NET expression syntax.
        /// One row is added so the column gets a value, e.g. "2*(3+4)" returns 14. Invalid syntax
        /// or an unknown name throws from the DataColumn or Rows.Add calls.
        /// </summary>
        internal static double Evaluate(string expression)
        {
            var loDataTable = new DataTable();
            var loDataColumn = new DataColumn("Eval", typeof(double), expression);
            loDataTable.Columns.Add(loDataColumn);
            loDataTable.Rows.Add(0);
            return (double)(loDataTable.Rows[0]["Eval"]);

        }

        /// <summary>
        /// Sends the text to this player's client through the game's network message; type is
        /// passed through unchanged.
        /// </summary>
        public static void SendTextMessage(this Player player, string message, int type = 0)
        {
            BelroTo.Game.NetMsg.SendTextMessage.SendToClient(player, message, type);
        }

        /// <summary>
        /// Returns false on a dedicated server. It also returns false with fewer than 3 corners,
        /// but only after any marker with this name has been removed, so such a call clears an
        /// existing marker. On success the marker is stored under name and true is returned.
        /// </summary>
        internal static bool SetAreaMarker(string name, uint color = 0xFFFFFFFF, Vector3? centerInput = null, params Vector3[] corners)
        {
            if (Game.IsDedicatedServer)
                return false;

            // start the stopwatch
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            //height of the redfog quad
            float height = 3;

            //delete existing marker if present
            if (AreaMarker.ContainsKey(name))
            {
                // The old entity is removed from the scene before its dictionary entry is dropped,
                // so no marker is left orphaned when a new one takes its name.
                SuperKludge.RemoveEntity(AreaMarker[name]);
                AreaMarker.Remove(name);
            }

            if (corners.Count() < 3)
                return false;

            //create a base mesh, a cylinder to start with
            var marker = SuperKludge.CreateVisualEntityFromPropTemplate("mod/x-misc/area_marker_corners", new Transform(new Vector3()));

            // The template's first model and its first mesh are both replaced with copies before
            // any vertex is edited. Mesh edits below then change only this marker's mesh.
            var model = Assets.GetCopy(marker.GetModelInstanceModel(0));
            marker.SetModelInstanceModel(0, model);
            var mesh = Assets.GetCopy(model.GetMesh(0,0)); //full size copy of mesh for some weird reason also copying the original mesh?
            model.SetMesh(0,0, mesh);

            // The wireframe material and the tint go on after the copies are installed, so they
            // apply to the copied model.
            marker.SetMaterial(Assets.Get<Material>("mod/x-misc/wireframe"));
            marker.SetColor(color);
            AreaMarker[name] = marker;

            List<Vector3> localCorners = new List<Vector3>();
            Vector3 localCenter;
            // With no center given, the corners are averaged and the result is dropped to terrain
            // height. A given center is used exactly as passed, including its Z.
            if (!centerInput.HasValue)
            {
                //average all corners and put the center on the ground
                localCenter = GeomHelper.Vector3Average(corners.ToList());
                localCenter.Z = TerrainHelper.GetGroundHeight(World.Scene, localCenter);
            }
            else
                localCenter = centerInput.Value;

            var centerPosition = new Transform(localCenter);

            //sort corners by angle around the center and put them on the ground
            foreach (var corner in corners.OrderBy(m => Math.Atan2(m.Y - centerPosition.Translation.Y, m.X - centerPosition.Translation.X)))
            {
                // Corners are visited in ascending Atan2 angle around the center, from just above
                // -π counterclockwise. For center (0,0) and corners (1,0), (0,1), (-1,0), (0,-1),
                // the order is (0,-1), (1,0), (0,1), (-1,0). Each corner is also moved to terrain
                // height.
                var groundCorner = new Vector3(corner.X, corner.Y, 0f);
                groundCorner.Z = TerrainHelper.GetGroundHeight(World.Scene, groundCorner);
                localCorners.Add(groundCorner);
            }

            // Placing the marker at the center makes mesh coordinates local to it; LocalPos and
            // ParentPos convert between world and these local positions below.
            marker.Position = centerPosition;

            // Finds the first top vertex (Z > 0) sitting on the local Z axis, the template's top
            // center. It is later moved, with its duplicates, to the local origin. First throws if
            // the template has no such vertex.
            var closestMeshVertexId = mesh.Vertices.Select((v, i) => new { v, i }).Where(m => m.v.Position.Z > 0 && m.v.Position.X == 0 && m.v.Position.Y == 0).First().i;
            var topVerticesElements = mesh.Vertices.Where(x => x.Position.Z > 0).ToList();
            // Vertices split at seams share a position. Grouping by a string of X, Y and Z keeps
            // one vertex per position.
            topVerticesElements = topVerticesElements.GroupBy(x => x.Position.X.ToString() + x.Position.Y + x.Position.Z).Select(y => y.First()).ToList<MeshVertex>(); //remove duplicates
            // Drops the center vertex so that only ring vertices remain.
            topVerticesElements.RemoveAll(n => n.Position.X == 0 && n.Position.Y == 0);
            // Rim threshold: 95% of the largest top-vertex length, with Z included. A rim at
            // length 10 gives 9.5, so only vertices beyond 9.5 count as outer rim.
            var maxRadius = mesh.Vertices.Where(x => x.Position.Z > 0).OrderByDescending(o => o.Position.Length()).First().Position.Length() * 0.95f;
            // Indices of the outer-rim vertices, ordered by angle around Z starting just above -π.
            // Their positions in this list, not their mesh indices, are what the anchor and
            // interpolation steps below count with.
            var topVerticesDescending = mesh.Vertices.Select((v, i) => new { v, i }).Where(n => (topVerticesElements.Contains(n.v) && n.v.Position.Length() > maxRadius)).OrderBy(x => x.i).Select((x) => x.i).OrderBy(m => Math.Atan2(mesh.Vertices[m].Position.Y, mesh.Vertices[m].Position.X)).ToList();
            //verteces positioned at maxRadius
            var indexAllDescendingMap = new Dictionary<int, List<int>>();
            // For each rim vertex, collects the inner top vertices on the same ray, within 0.001
            // rad of its angle and inside the threshold, ordered nearest the center first. These
            // become the inner rows placed later.
            foreach (var topVertex in topVerticesDescending)
            {
                //find vertexes with same angle
                var angle = Math.Atan2(mesh.Vertices[topVertex].Position.Y, mesh.Vertices[topVertex].Position.X);
                var indexRadius = mesh.Vertices.Select((v, i) => new { v, i }).Where(n => (topVerticesElements.Contains(n.v) && (n.v.Position.Length() < maxRadius) && Math.Abs(angle - Math.Atan2(n.v.Position.Y, n.v.Position.X)) < 0.001f)).OrderBy((x) => x.i).Select((x) => x.i).OrderBy(m => (mesh.Vertices[m].Position.Length())).ToList();
                indexAllDescendingMap.Add(topVertex, indexRadius);
            }

            Profile.Message(topVerticesDescending.Count);
            // Snapshot of the vertices in their original positions. The pairing below must run
            // before any vertex is moved, because it matches top and bottom vertices by their
            // template X and Y.
            var existingVertices = mesh.Vertices.ToList();
            var pairsTopVertexToBottom = new Dictionary<int,int>();
            
            //link upper undulated edge with lower flat edge
            foreach (var vertexId in existingVertices)
            {
                if (vertexId.Position.Z > 0)
                {
                    var topVertexIndex = existingVertices.IndexOf(vertexId);
                    // A bottom partner is any vertex below Z = 0 with exactly the same X and Y as
                    // this top vertex. Only the first one found is recorded, by its index in the
                    // snapshot.
                    var bottomVertex = mesh.Vertices.Where(m => m.Position.Z < 0 && m.Position.X == mesh.Vertices[topVertexIndex].Position.X && m.Position.Y == mesh.Vertices[topVertexIndex].Position.Y).ToList();
                    if (bottomVertex.Any())
                        pairsTopVertexToBottom.Add(topVertexIndex, existingVertices.IndexOf(bottomVertex.First()));
                }
            }

            //move to center
            SetMeshVertexPosition(mesh, closestMeshVertexId, new Vector3());

            //Position and undulate points shapes
            //  method 1: linear undulation with top points falling between "corners" to be first from left (rows start at angle 0, counter clock)
            //              tops and down are linearly interpolated based on relative point position
             var topVerticesAngleSorter = new List<int>();
            //  Calculate undulation positions
            var segments = (double)topVerticesDescending.Count / corners.Count();
            // Spreads one anchor per corner evenly over the rim, at floor(i * rim count / corner
            // count). With 32 rim vertices and 4 corners the anchors are 0, 8, 16, 24; with 5
            // corners, 6.4 per segment gives 0, 6, 12, 19, 25.
            for (int i = 0; i < corners.Count(); i++)
                topVerticesAngleSorter.Add((int)(i * segments));
            //bring shape angle aligned points into position
            foreach (var i in topVerticesAngleSorter)
            {
                // The i-th anchor receives the i-th angle-sorted corner, converted to marker-local
                // coordinates, so the rim's own angle order and the corners' order line up.
                var topIndex = topVerticesDescending[i];
                var location = centerPosition.LocalPos(localCorners[topVerticesAngleSorter.IndexOf(i)]);
                SetMeshVertexPosition(mesh, topIndex, location);
            }

            //position the remaining points
            foreach (var vertexIndex in topVerticesDescending)
            {
                // Rim vertices that are not anchors are placed between their surrounding anchors.
                var index = topVerticesDescending.IndexOf(vertexIndex);
                if (!topVerticesAngleSorter.Contains(index))
                {
                    //calculate relative position inbetween points
                    var endPoint = topVerticesAngleSorter.Where(n => n <= index).OrderByDescending(f => f).First();
                    var ocsBeginning = topVerticesAngleSorter.Where(n => n >= index).OrderBy(f => f).FirstOrDefault();
                    var delta = ocsBeginning - endPoint;
                    // Wrap case: with 32 rim vertices and anchors 0, 8, 16, 24, index 27 has
                    // previous anchor 24 and next anchor 0. delta is -24 + 32 = 8, so t = 3/8 and
                    // the vertex sits 3/8 of the way from anchor 24 to anchor 0.
                    if (delta < 0) delta += topVerticesDescending.Count;
                    var shapeRelativePos = (((float)(index - endPoint)) / delta);
                    //calculate striped shape coordinates
                    Vector3 position = mesh.Vertices[topVerticesDescending[endPoint]].Position * (1.0f - shapeRelativePos) +
                        mesh.Vertices[topVerticesDescending[ocsBeginning]].Position * shapeRelativePos;
                    // After interpolating in the plane, Z is reset to the terrain height at the
                    // world point, relative to the center's Z, so the rim follows the ground
                    // between corners.
                    position.Z = TerrainHelper.GetGroundHeight(World.Scene, centerPosition.ParentPos(position)) - centerPosition.Translation.Z;
                    SetMeshVertexPosition(mesh, vertexIndex, position);
                }
            }

            //undulate additional rows to be on terrain too
            foreach (var dictionary in indexAllDescendingMap)
            {
                // The n inner vertices on a ray sit at fractions (k+1)/(n+2) from the center
                // toward the rim vertex. For n = 3 that is 1/5, 2/5 and 3/5, which keeps them
                // short of the rim. Each is then dropped to the terrain.
                foreach (var vertexIndex in dictionary.Value)
                {
                    //calculate relative position inbetween shape and top row
                    var rowRelativePos = ((dictionary.Value.IndexOf(vertexIndex) + 1) / (((float)dictionary.Value.Count + 2)));
                    //calculate striped shape coordinates
                    Vector3 position = mesh.Vertices[closestMeshVertexId].Position * (1.0f - rowRelativePos) +
                        mesh.Vertices[dictionary.Key].Position * rowRelativePos;
                    position.Z = TerrainHelper.GetGroundHeight(World.Scene, centerPosition.ParentPos(position)) - centerPosition.Translation.Z;
                    SetMeshVertexPosition(mesh, vertexIndex, position);
                }
            }

            //set lower row level to height below the top row
            foreach (var vertices in pairsTopVertexToBottom)
            {
                // Each bottom partner takes its top vertex's final position, lowered by height.
                // The bottom ring therefore keeps a constant depth under the ground-following top.
                var vertex = mesh.Vertices[vertices.Key].Position;
                vertex.Z -= height;
                SetMeshVertexPosition(mesh, vertices.Value, vertex);
            }

            //calculate normals
            var indices = mesh.Indices;
            // Computes one flat normal per triangle. If the point far below the marker,
            // (0,0,-1000), lies in front of a triangle, its first and third indices are swapped,
            // which reverses the winding, and the normal is recomputed. The new order is written
            // back to the index buffer.
            for (var j = 0; j < mesh.Indices.Count; j += 3)
            {
                int i1 = (int)indices[j];
                int i2 = (int)indices[j + 1];
                int i3 = (int)indices[j + 2];

                Vector3 normal = GeomHelper.CalculateNormal(mesh.Vertices[i1].Position, mesh.Vertices[i2].Position, mesh.Vertices[i3].Position);
                if(GeomHelper.IsInFrontOf(new Vector3(0f,0f,-1000f), mesh.Vertices[i1].Position, normal))
                {
                    i3 = (int)indices[j];
                    i1 = (int)indices[j + 2];
                    normal = GeomHelper.CalculateNormal(mesh.Vertices[i1].Position, mesh.Vertices[i2].Position, mesh.Vertices[i3].Position);
                }

                var vertex0 = mesh.Vertices[i1];
                var vertex1 = mesh.Vertices[i2];
                var vertex2 = mesh.Vertices[i3];
                // Vertices shared by several triangles are overwritten each time, so each one ends
                // with the normal and tangent of the last triangle that uses it.
                vertex0.Normal = normal;
                vertex1.Normal = normal;
                vertex2.Normal = normal;
                vertex0.Tangent = GeomHelper.CalculateTangent(normal);
                vertex1.Tangent = GeomHelper.CalculateTangent(normal);
                vertex2.Tangent = GeomHelper.CalculateTangent(normal);
                mesh.Vertices[i1] = vertex0;
                mesh.Vertices[i2] = vertex1;
                mesh.Vertices[i3] = vertex2;
                mesh.Indices[j] = (uint)i1;
                mesh.Indices[j + 1] = (uint)i2;
                mesh.Indices[j + 2] = (uint)i3;
            }

            //move to center but sink height
            marker.Position = centerPosition.TranslateZ(height);

            stopwatch.Stop();
            // True is returned only after the mesh has been fully reshaped and the marker placed.
            return true;

        }

        /// <summary>
        /// Runs the same pipeline as SetAreaMarker but with nothing snapped to terrain. The corners
        /// keep their own Z and the center is their plain 3D average. The rim and rows are
        /// interpolated in 3D, the bottom ring sits only 0.05 below, and the template's material is
        /// kept. One corner is enough, and any old marker under name is removed even when the
        /// corners array is empty.
        /// </summary>
        internal static void SetAirMarker(string name, uint color, params Vector3[] corners)
        {
            if (Game.IsDedicatedServer)
                return;

            // start the stopwatch
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            //height of the redfog quad
            float height = .05f;

            //delete existing marker if present
            if (AreaMarker.ContainsKey(name))
            {
                SuperKludge.RemoveEntity(AreaMarker[name]);
                AreaMarker.Remove(name);
            }

            if (corners.Count() == 0)
                return;

            //create a base mesh, a cylinder to start with
            var marker = SuperKludge.CreateVisualEntityFromPropTemplate("mod/x-misc/area_marker_corners", new Transform(new Vector3()));

            var model = Assets.GetCopy(marker.GetModelInstanceModel(0));
            marker.SetModelInstanceModel(0, model);
            var mesh = Assets.GetCopy(model.GetMesh(0, 0)); //full size copy of mesh for some weird reason also copying the original mesh?
            model.SetMesh(0, 0, mesh);

            marker.SetColor(color);
            AreaMarker[name] = marker;

            List<Vector3> localCorners = new List<Vector3>();
            // Corners are used in the order given, not sorted by angle, so callers must pass them
            // in rim order, counterclockwise from just above -π, or the shape crosses itself.
            foreach (var point in corners)
            {
                var localWorldPoint = new Vector3(point.X, point.Y, point.Z);
                localCorners.Add(localWorldPoint);
            }
            // The center takes the average Z of the corners, so the marker floats at the corners'
            // mean height.
            var localCenter = GeomHelper.Vector3Average(localCorners);

            var centerPosition = new Transform(localCenter);
            marker.Position = centerPosition;

            var closestMeshVertexId = mesh.Vertices.Select((v, i) => new { v, i }).Where(m => m.v.Position.Z > 0 && m.v.Position.X == 0 && m.v.Position.Y == 0).First().i;
            var topVerticesElements = mesh.Vertices.Where(x => x.Position.Z > 0).ToList();
            topVerticesElements = topVerticesElements.GroupBy(x => x.Position.X.ToString() + x.Position.Y + x.Position.Z).Select(y => y.First()).ToList<MeshVertex>(); //remove duplicates
            topVerticesElements.RemoveAll(n => n.Position.X == 0 && n.Position.Y == 0);
            var maxRadius = mesh.Vertices.Where(x => x.Position.Z > 0).OrderByDescending(o => o.Position.Length()).First().Position.Length() * 0.95f;
            var topVerticesDescending = mesh.Vertices.Select((v, i) => new { v, i }).Where(n => (topVerticesElements.Contains(n.v) && n.v.Position.Length() > maxRadius)).OrderBy(x => x.i).Select((x) => x.i).OrderBy(m => Math.Atan2(mesh.Vertices[m].Position.Y, mesh.Vertices[m].Position.X)).ToList();
            //verteces positioned at maxRadius
            var indexAllDescendingMap = new Dictionary<int, List<int>>();
            foreach (var topVertex in topVerticesDescending)
            {
                //find vertexes with same angle
                var angle = Math.Atan2(mesh.Vertices[topVertex].Position.Y, mesh.Vertices[topVertex].Position.X);
                var indexRadius = mesh.Vertices.Select((v, i) => new { v, i }).Where(n => (topVerticesElements.Contains(n.v) && (n.v.Position.Length() < maxRadius) && Math.Abs(angle - Math.Atan2(n.v.Position.Y, n.v.Position.X)) < 0.001f)).OrderBy((x) => x.i).Select((x) => x.i).OrderBy(m => (mesh.Vertices[m].Position.Length())).ToList();
                indexAllDescendingMap.Add(topVertex, indexRadius);
            }

            Profile.Message(topVerticesDescending.Count);
            var existingVertices = mesh.Vertices.ToList();
            var pairsTopVertexToBottom = new Dictionary<int, int>();

            //link upper undulated edge with lower flat edge
            foreach (var vertexId in existingVertices)
            {
                if (vertexId.Position.Z > 0)
                {
                    var topVertexIndex = existingVertices.IndexOf(vertexId);
                    var bottomVertex = mesh.Vertices.Where(m => m.Position.Z < 0 && m.Position.X == mesh.Vertices[topVertexIndex].Position.X && m.Position.Y == mesh.Vertices[topVertexIndex].Position.Y).ToList();
                    if (bottomVertex.Any())
                        pairsTopVertexToBottom.Add(topVertexIndex, existingVertices.IndexOf(bottomVertex.First()));
                }
            }

            //move to center
            SetMeshVertexPosition(mesh, closestMeshVertexId, new Vector3());

            //Position and undulate points shapes
            //  method 1: linear undulation with top points falling between "corners" to be first from left (rows start at angle 0, counter clock)
            //              tops and down are linearly interpolated based on relative point position
            var topVerticesAngleSorter = new List<int>();
            //  Calculate undulation positions
            var segments = (double)topVerticesDescending.Count / corners.Count();
            // With a single corner the only anchor is 0, and every other rim vertex wraps from
            // anchor 0 back to anchor 0 with delta equal to the rim count. All of them collapse
            // onto that corner.
            for (int i = 0; i < corners.Count(); i++)
                topVerticesAngleSorter.Add((int)(i * segments));
            //bring shape angle aligned points into position
            foreach (var i in topVerticesAngleSorter)
            {
                var topIndex = topVerticesDescending[i];
                var location = centerPosition.LocalPos(localCorners[topVerticesAngleSorter.IndexOf(i)]);
                SetMeshVertexPosition(mesh, topIndex, location);
            }

            //position the remaining points
            foreach (var vertexIndex in topVerticesDescending)
            {
                var index = topVerticesDescending.IndexOf(vertexIndex);
                if (!topVerticesAngleSorter.Contains(index))
                {
                    //calculate relative position inbetween points
                    var endPoint = topVerticesAngleSorter.Where(n => n <= index).OrderByDescending(f => f).First();
                    var ocsBeginning = topVerticesAngleSorter.Where(n => n >= index).OrderBy(f => f).FirstOrDefault();
                    var delta = ocsBeginning - endPoint;
                    if (delta < 0) delta += topVerticesDescending.Count;
                    var shapeRelativePos = (((float)(index - endPoint)) / delta);
                    //calculate striped shape coordinates
                    Vector3 position = mesh.Vertices[topVerticesDescending[endPoint]].Position * (1.0f - shapeRelativePos) +
                        mesh.Vertices[topVerticesDescending[ocsBeginning]].Position * shapeRelativePos;
                    // Unlike the area version, Z comes from the interpolation itself, so the rim
                    // runs in straight 3D lines between corners.
                    SetMeshVertexPosition(mesh, vertexIndex, position);
                }
            }

            //interpolate additional rows between center and top row
            foreach (var dictionary in indexAllDescendingMap)
            {
                foreach (var vertexIndex in dictionary.Value)
                {
                    //calculate relative position inbetween shape and top row
                    var rowRelativePos = ((dictionary.Value.IndexOf(vertexIndex) + 1) / (((float)dictionary.Value.Count + 2)));
                    //calculate striped shape coordinates
                    Vector3 position = mesh.Vertices[closestMeshVertexId].Position * (1.0f - rowRelativePos) +
                        mesh.Vertices[dictionary.Key].Position * rowRelativePos;
                    // Inner rows are likewise spaced at (k+1)/(n+2) between the center and the
                    // rim, with no ground snapping.
                    SetMeshVertexPosition(mesh, vertexIndex, position);
                }
            }

            //set lower row level to height below the top row
            foreach (var vertices in pairsTopVertexToBottom)
            {
                var vertex = mesh.Vertices[vertices.Key].Position;
                vertex.Z -= height;
                SetMeshVertexPosition(mesh, vertices.Value, vertex);
            }

            //calculate normals
            var indices = mesh.Indices;
            for (var j = 0; j < mesh.Indices.Count; j += 3)
            {
                int i1 = (int)indices[j];
                int i2 = (int)indices[j + 1];
                int i3 = (int)indices[j + 2];

                Vector3 normal = GeomHelper.CalculateNormal(mesh.Vertices[i1].Position, mesh.Vertices[i2].Position, mesh.Vertices[i3].Position);
                if (GeomHelper.IsInFrontOf(new Vector3(0f, 0f, -1000f), mesh.Vertices[i1].Position, normal))
                {
                    i3 = (int)indices[j];
                    i1 = (int)indices[j + 2];
                    normal = GeomHelper.CalculateNormal(mesh.Vertices[i1].Position, mesh.Vertices[i2].Position, mesh.Vertices[i3].Position);
                }

                var vertex0 = mesh.Vertices[i1];
                var vertex1 = mesh.Vertices[i2];
                var vertex2 = mesh.Vertices[i3];
                vertex0.Normal = normal;
                vertex1.Normal = normal;
                vertex2.Normal = normal;
                vertex0.Tangent = GeomHelper.CalculateTangent(normal);
                vertex1.Tangent = GeomHelper.CalculateTangent(normal);
                vertex2.Tangent = GeomHelper.CalculateTangent(normal);
                mesh.Vertices[i1] = vertex0;
                mesh.Vertices[i2] = vertex1;
                mesh.Vertices[i3] = vertex2;
                mesh.Indices[j] = (uint)i1;
                mesh.Indices[j + 1] = (uint)i2;
                mesh.Indices[j + 2] = (uint)i3;
            }

            //move to center but raise
            marker.Position = centerPosition.TranslateZ(height);

            stopwatch.Stop();
        }

        /// <summary>
        /// Moves a vertex and every other vertex sharing its current exact position to the new
        /// position. Seam-split copies therefore move together and the mesh stays closed. The
        /// search is a full scan, so each call is linear in the vertex count.
        /// </summary>
        private static void SetMeshVertexPosition(Mesh mesh, int vertexId, Vector3 position)
        {
            var vertex = mesh.Vertices[vertexId];
            //also apply to other doublicate elements in list
            var duplicates = mesh.Vertices.Select((m, i) => new { v = m, i = i }).Where(m => (m.v.Position.X == vertex.Position.X) && (m.v.Position.Y == vertex.Position.Y) && (m.v.Position.Z == vertex.Position.Z)).Select(x => x.i).ToList<int>();
            vertex.Position = position;
            // The list of matches includes vertexId itself, so the target vertex is written back
            // through the indexer here together with its copies.
            foreach (var duplicateId in duplicates)
            {
                var duplicate = mesh.Vertices[duplicateId];
                duplicate.Position = position;
                mesh.Vertices[duplicateId] = duplicate;
            }
        }

        internal static void LogRawString(string text)
        {
            // Braces are doubled, the string.Format escape, so text containing { or } is logged
            // literally instead of being read as format placeholders.
            Engine.Log(LogType.Std, text.Replace("{", "{{").Replace("}", "}}"));
        }

        /// <summary>
        /// max is exclusive; min equal to max returns min, and min greater than max makes
        /// Random.Next throw ArgumentOutOfRangeException.
        /// </summary>
        public static int GetRandomValue(int min, int max)
        {
            return _random.Next(min, max);
        }

        public static string CleanPath(Asset asset, bool returnPath = false)
        {
            // A null asset gives the literal text "null", not a null reference.
            if (asset == null)
                return "null";

            return CleanPath(asset.Path, returnPath);
        }

        public static string CleanPath(string assetPath, bool returnPath = false)
        {
            if (assetPath == null)
                return "null";

            // Splits at the last '/'. With returnPath the directory part keeps its trailing slash,
            // so "/mod/x/tree" gives "/mod/x/" and otherwise "tree". With no slash, LastIndexOf is
            // -1, so the directory part is empty and the name is the whole string.
            if (returnPath)
            {
                return assetPath.Substring(0, assetPath.LastIndexOf('/') + 1);
            }
            return assetPath.Substring(assetPath.LastIndexOf('/') + 1);
        }

        public static void Swap<T>(this IList<T> list, int indexA, int indexB)
        {
            var mem = list[indexA];
            list[indexA] = list[indexB];
            list[indexB] = mem;
        }

        public static Vector3 DirectionToLookAt(this Transform transform, Vector3 destination)
        {
            // Unit vector from this transform's translation toward destination.
            return (destination - transform.Translation).Normalize();
        }

        /// <summary>
        /// converts mouse position to place in worldspace with camera 
        /// </summary>
        public static Transform GetMouseVector()
        {
            // Divides the mouse position by the UI size to get 0..1 screen coordinates, which the
            // world view unprojects into a transform. Its translation and Forward are used as a
            // ray, as in GetMouseGroundPosition.
            var mousePosNorm = new Vector2(UI.MousePosition.X / UI.Size.X, UI.MousePosition.Y / UI.Size.Y);
            return World.View.Unproject(mousePosNorm);
        }

        /// <summary>
        /// Parses with the invariant culture, so "1.5" succeeds and "1,5" fails. On failure output
        /// keeps its old value and false is returned. A null string converts to 0 and returns true.
        /// Values beyond float range become infinity on the cast.
        /// </summary>
        public static bool ToFloat(this string value, ref float output)
        {
            double d = output;
            try
            {     
                d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch
            {
                return false;
            }
            output = (float)d;
            return true;
        }

        /// <summary>
        /// Yields every defined member whose bits are all set in input. A member whose value is
        /// zero is always yielded, since HasFlag with 0 is always true.
        /// </summary>
        public static IEnumerable<Enum> GetFlags(this Enum input)
        {
            foreach (Enum value in Enum.GetValues(input.GetType()))
                if (input.HasFlag(value))
                    yield return value;
        }

        static int _loopChecker = 0;

        /// <summary>
        /// A call with 0 resets the shared counter; every other call increments it and throws once
        /// it reaches i. After LoopBreaker(0), the third LoopBreaker(3) throws with the counter at
        /// 3.
        /// </summary>
        public static void LoopBreaker(int i)
        {
            if (i == 0)
            {
                _loopChecker = 0;
                return;
            }

            _loopChecker++;

            if (_loopChecker >= i)
            {
                throw new Exception("Looped " + _loopChecker + "(max " + i);
            }
        }

        /// <summary>
        /// Rebuilds the map so each key is a current asset path. A key that still resolves is kept
        /// as is. Otherwise the key's last segment is matched against the ends of asset paths under
        /// "/mod/". No match drops the entry with a warning; several matches take the first, also
        /// with a warning. For example "/mod/old/tree" could become "/mod/new/tree".
        /// </summary>
        public static Dictionary<string, T> FixAssetPath<T, AssetType>(Dictionary<string, T> data)
            where AssetType : Asset
        {
            var ret = new Dictionary<string, T>();
            foreach (var pair in data)
            {
                var existingAsset = Assets.TryGet<AssetType>(pair.Key);
                if (existingAsset != null)
                {
                    ret[pair.Key] = pair.Value;
                    continue;
                }

                // Skips a key already present, for example one that an earlier entry was remapped
                // to.
                if (ret.ContainsKey(pair.Key))
                    continue;

                var items = Assets.GetMany<AssetType>("/mod/")
                                  .Where(x => x.Path.EndsWith(Helper.CleanPath(pair.Key)))
                                  .ToArray();

                if (items.Length == 0)
                {
                    DebugMessage.Add("WARNING: " + pair.Key + " does not exist any more (*/" + Helper.CleanPath(pair.Key) + ") , skipping",
                        GuiColor.Red);
                    continue;
                }
                else if (items.Length > 1)
                {
                    DebugMessage.Add("WARNING: " + pair.Key + " contains multiple hits, picking " + items[0],
                        GuiColor.Red);
                }

                // When several old keys remap to the same new path, the first value stays and the
                // later ones are dropped.
                if (!ret.ContainsKey(items[0].Path))
                {
                    ret.Add(items[0].Path, pair.Value);
                }
            }
            return ret;
        }

        public static void ClearArrows()
        {
            PropsHelper.RemoveArrow();
        }

        /// <summary>
        /// A numeric last segment is stripped and the count moves past it, then the count goes up
        /// again until the name is unused. "Rock_3" gives "Rock_5". With no number TryParse sets i
        /// to 0, so "Rock" gives "Rock_1", or "Rock_2" if "Rock_1" is taken.
        /// </summary>
        public static string GetCloneName(string name, List<string> all)
        {
            var parts = name.Split('_');
            int i = 1;
            if (int.TryParse(parts.Last(), out i))
            {
                i++;
                name = string.Join("_", parts.Take(parts.Length - 1));
            }
            i++;
            while (all.Contains(name + "_" + i))
                i++;

            return name + "_" + i;
        }

        /// <summary>
        /// Same key=value layout as DebugString but wrapped in braces. Each value's ToString is
        /// called directly, so entries must not be null.
        /// </summary>
        public static string ToDebugString<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
        {
            return "{" + string.Join(",", dictionary.Select(kv => kv.Key.ToString() + "=" + kv.Value.ToString()).ToArray()) + "}";
        }

        public static Vector3 GetMouseGroundPosition()
        {
            var v = GetMouseVector();

            RaycastHit hit;
            // Casts from the mouse ray up to 999999 units and hits only terrain. A miss returns
            // Vector3.Zero, which looks the same as a hit at the world origin.
            if (World.Scene.Raycast(v.Translation, v.Forward * 999999.0f, RaycastFlags.HitFirst,
                PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.Terrain), out hit))
            {
                return hit.Position;
            }

            return Vector3.Zero;
        }

        public static Dictionary<int, int>  ProjectilesAmount(this ProjectilePackInstance pack)
        {
            // Maps each pack key to the Number of that entry.
            return pack.Projectiles.ToDictionary(s => s.Key, f => f.Value.Number);

        }

        public static int ProjectilesIndex(this ProjectilePackInstance pack, HumanAgentData agentData)
        {
            // Returns the key of the entry equal to the agent's selected projectile. With no match
            // it gives 0, the same as a real key of 0.
            return pack.Projectiles.Where(pair => pair.Value == agentData.Inventory.SelectedProjectile)
                .Select(pair => pair.Key).FirstOrDefault();
        }

        /// <summary>
        /// Backed by debugvalues.txt in the user data folder. An existing key is read back through
        /// JObject and converted to T. A missing key, or a missing file, adds defaultValue and
        /// rewrites the whole file, so each new key is recorded for later editing. The file is
        /// written with TypeNameHandling.All, so values carry $type metadata where Json.NET adds
        /// it. Every call reads or writes the file.
        /// </summary>
        public static T DebugValue<T>(string index, T defaultValue)
        {
            var filePath = BelroTo.GetUserDataPath("debugvalues.txt");
            Dictionary<string, object> json;
            if (!File.Exists(filePath))
            {
                json = new Dictionary<string, object>();
                json[index] = defaultValue;
            }
            else
            {
                json = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(filePath));
                if (json.ContainsKey(index))
                {
                    var jObject = JObject.Parse(File.ReadAllText(filePath));
                    return jObject.GetValue(index).Value<T>();
                }
                else
                {
                    json.Add(index, defaultValue);
                }
            }
            File.WriteAllText(filePath, JsonConvert.SerializeObject(json, Formatting.Indented,
           new JsonSerializerSettings
           {
               TypeNameHandling = TypeNameHandling.All
           }));
            return defaultValue;
        }

        static Dictionary<string, Stopwatch> _stopwatch = new Dictionary<string, Stopwatch>();
        static Dictionary<string, List<float>> _stopwatchAvg = new Dictionary<string, List<float>>();
        public static void Stopwatch(string name, bool final = false, string info = null)
        {
            return;
        }

        /// <summary>
        /// &amp; binds tighter than |, so this is (color &amp; 0x00FFFFFF) | (alpha &amp;
        /// 0xFF000000). alpha must already sit in the top byte: 0x80000000 with 0xFF112233 gives
        /// 0x80112233, while 0x80 would give alpha 0.
        /// </summary>
        public static uint MergeColorWithAlpha(this uint color, uint alpha)
        {
            return color & 0x00FFFFFF | alpha & 0xFF000000;
        }

        /// <summary>
        /// Packed 0xAARRGGBB colors returned by the indicator-color getters and the ShowPlayerName
        /// factories below.
        /// </summary>
        public static readonly uint PlayerNameColor = 4000941530u;
        public static readonly uint SquadColor = 4009741312u;
        public static readonly uint SquadColorHighlighted = 4294953984u;
        public static readonly uint ClanColor = 3998457936u;
        public static readonly uint ClanColorHighlighted = 4283670608u;
        public static readonly uint EnemyBotColour = 4289997611u;
        public static readonly uint EnemyBotColourHighlight = 4289989901u;
        public static readonly uint EnemyBotNameColour = 4294926946u;
        public static readonly uint FriendlyBotColour = 4288239631u;
        public static readonly uint FriendlyBotColourHighlight = 4293769856u;
        public static readonly uint FriendlyBotNameColor = 4293429533u;

        /// <summary>
        /// Windows are shown and hidden by moving the ContainerWidget stored in UserData, not by
        /// destroying it. A window whose UserData is anything else is left unchanged.
        /// </summary>
        public static void Show(this Window window)
        {
            var cont = window.UserData as ContainerWidget;
            if (cont != null)
            {
                cont.Position = new Vector2(0f);
            }
        }

        public static void Hide(this Window window)
        {
            var cont = window.UserData as ContainerWidget;
            if (cont != null)
            {
                // Moves the container to (10000, 10000), far outside the screen area.
                cont.Position = new Vector2(10000f);
            }
        }

        public static void Toggle(this Window window)
        {
            var cont = window.UserData as ContainerWidget;
            if (cont != null)
            {
                // A container with X below 1 counts as shown and is hidden; any other X, even one
                // moved there by other code, counts as hidden and is shown.
                cont.Position = cont.Position.X < 1
                    ? new Vector2(10000f)
                    : new Vector2(0f);
            }
        }

        /// <summary>
        /// Integer grid from -a to a on both axes, keeping a point only when both |x| &gt; 2 and
        /// |y| &gt; 2. This leaves four corner blocks around an empty cross. For a = 3 it gives
        /// just (±3, ±3); for a &lt;= 2 the list is empty. Z is not changed.
        /// </summary>
        public static List<Vector3> FillSquare(this Vector3 origin, int a)
        {
            var list = new List<Vector3>();
            for (int x = -a; x <= a; x++)
            {
                for (int y = -a; y <= a; y++)
                {
                    if (x < -2 || x> 2)
                    {
                        if (y < -2 || y > 2)
                        {
                            list.Add(origin + new Vector3(x, y, 0));
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Agents spawned by FillAgents, kept so that RemoveAgents can remove them as a batch.
        /// </summary>
        private static List<Agent> _agents = new List<Agent>();

        public static void FillAgents(Vector3 origin, int a)
        {
            // One fighter is spawned per grid point, lowered to the ground first, and given its
            // combat type; each is recorded for RemoveAgents.
            var squareFilled = FillSquare(origin, a);
            foreach (var point in squareFilled)
            {
                var agent = SuperKludge.SpawnFighter(new Transform(point.ToGround(false)));
                agent.Get<HumanAgentData>().Combat.SetCombatType(); 
                _agents.Add(agent);
            }
        }

        public static void RemoveAgents()
        {
            foreach (var agent in _agents)
            {
                // Every tracked agent is removed and the list cleared, so a second call does
                // nothing.
                agent.Remove(false);
            }
            _agents.Clear();
        }

        // sets a point to the next point on all surfaces
        public static Vector3 SetToGround(this Vector3 point, float distance = 100f, float offset = 1, PhysicsObjectFlags filter = PhysicsObjectFlags.ObjectsAndTerrain)
        {
            // The ray starts offset units above the point and reaches distance units down, so a
            // surface slightly above the point is still found. With Z = 10, offset 1 and distance
            // 100, the ray runs from Z 11 to Z -89. A miss returns Vector3.Zero, and the input is
            // never modified.
            RaycastHit hit;
            if (World.Scene.Raycast(point + Vector3.Up * offset, Vector3.Down * distance, RaycastFlags.HitFirst,
                PhysicsHelper.GetQueryFilter(filter), out hit))
            {
                return hit.Position;
            }

            return Vector3.Zero;
        }

        public static float GetHeight(this Vector3 point, float distance = 100f)
        {
            RaycastHit hit;
            // Measures down from the point itself, with no offset, and returns its height above
            // the first hit. A miss returns float.MaxValue, so "nothing below" reads as infinitely
            // high.
            if (World.Scene.Raycast(point, Vector3.Down * distance, RaycastFlags.FilterBackfacing,
                PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.ObjectsAndTerrain), out hit))
            {
                return point.Z - hit.Position.Z;
            }

            return float.MaxValue;
        }

        public static void AddItem(this TroopLoadoutDto dto, string name, AbstractItemBlueprint b)
        {
            // A null blueprint is ignored. Each known type fills one loadout slot; Sword and
            // LongSword both fill Weapon, and Box and Cloak both fill AdditionalSlot1, so the
            // later call wins. Any other type throws ArgumentOutOfRangeException.
            if(b == null)
                return;
        
            switch (b.Type)
            {
                case ItemBlueprintType.Gauntlets:
                    dto.GlovesBlueprint = name;
                    break;
                case ItemBlueprintType.HelmetHeavy:
                    dto.HeadArmorBlueprint = name;
                    break;
                case ItemBlueprintType.Boots:
                    dto.LegArmorBlueprint = name;
                    break;
                case ItemBlueprintType.ClothesBottom:
                    dto.BodyClothingBlueprint = name;
                    break;
                case ItemBlueprintType.ClothesUpperTunic:
                    dto.BodyPaddedBlueprint = name;
                    break;
                case ItemBlueprintType.LimbBelted:
                    dto.BodyMailBlueprint = name;
                    break;
                case ItemBlueprintType.Surcoat:
                    dto.BodyTopBlueprint = name;
                    break;
                case ItemBlueprintType.Sword:
                    dto.Weapon = name;
                    break;
                case ItemBlueprintType.LongSword:
                    dto.Weapon = name;
                    break;
                case ItemBlueprintType.Box:
                    dto.AdditionalSlot1 = name;
                    break;
                case ItemBlueprintType.Cloak:
                    dto.AdditionalSlot1= name;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static ShowPlayerName CreateBattlegroundsShowPlayerName()
        {

            // The delegates are, in order: the visibility predicate for other agents, the
            // highlighted indicator color, the normal indicator color, and the name color. Agents
            // with no Player get the enemy-bot name color, all others white.
            return new ShowPlayerName(/*showOthers*/ agent => 
                {
                    //show other players only if teams are inactive or they are in my team
                    var myTeam = Network.MyPlayer.Get<PlayerData>().Team;
                    return (!myTeam.Active || agent.GetPlayerData<PlayerData>().Team == myTeam);
                },
                agent => Helper.GetPlayerHighlightIndicatorColour(agent),
                agent => Helper.GetPlayerIndicatorColour(agent),
                agent => agent.Player == null ? EnemyBotNameColour : global::BelroTo.Sdk.Color.White.Value);
        }
        public static uint GetPlayerIndicatorColour(Agent agent)
        {
            // Priority: an agent with no Player gets the bot color; a matching squad above 0 gets
            // squad; a matching clan tag gets clan; anything else gets white at alpha 204. Squad 0
            // never matches, so unsquadded players are not grouped together.
            if (agent.Player == null)
            {
                return EnemyBotColour; //bots and gaia-agent
            }
            var agentData = agent.GetPlayerData<BattlegroundsPlayerData>();
            //check for squad & agent is memeber of squad & don't check for owner
            if (agentData.Squad > 0 &&
                agentData.Squad == Network.MyPlayer.Get<BattlegroundsPlayerData>().Squad)
            {

                return SquadColor;
            }
            //check for same clan
            if (agentData.ClanTag == Network.MyPlayer.Get<BattlegroundsPlayerData>().ClanTag)
            {

                return ClanColor;
            }
            return global::BelroTo.Sdk.Color.White.Alpha(204).Value;
        }

        public static uint GetPlayerHighlightIndicatorColour(Agent agent)
        {
            // Same priority as GetPlayerIndicatorColour, but with the highlighted colors and fully
            // opaque white as the fallback.
            if (agent.Player == null)
            {
                return EnemyBotColourHighlight; //bots and gaia-agent
            }
            var agentData = agent.GetPlayerData<BattlegroundsPlayerData>();
            //check for squad & agent is memeber of squad & don't check for owner
            if (agentData.Squad > 0 &&
                agentData.Squad == Network.MyPlayer.Get<BattlegroundsPlayerData>().Squad)
            {

                return SquadColorHighlighted;
            }
            //check for same clan
            if (agentData.ClanTag == Network.MyPlayer.Get<BattlegroundsPlayerData>().ClanTag)
            {
                return ClanColorHighlighted;
            }
            return global::BelroTo.Sdk.Color.White.Value;
        }

        public static ShowPlayerName CreateDuelShowPlayerName()
        {
            return new ShowPlayerName(/*showOthers*/ agent =>
                {
                    // Both PlayerData objects are cast to DuelPlayerData, so this predicate only
                    // works where players carry duel data; any other type throws
                    // InvalidCastException.
                    var myPlayerType = ((DuelPlayerData)Network.MyPlayer.Get<PlayerData>()).CurrentMiniGame;
                    var playerMiniGame = ((DuelPlayerData)agent.GetPlayerData<PlayerData>()).CurrentMiniGame;
                    var myTeam = Network.MyPlayer.Get<PlayerData>().Team;

                    // Two players both in the Arena mini-game never see each other's names.
                    // Otherwise a name is shown when the mini-games differ, or when they match and
                    // both players are on the same team.
                    if (myPlayerType == DuelPlayerData.MiniGameType.Arena && playerMiniGame == DuelPlayerData.MiniGameType.Arena)
                        return false;

                    return myPlayerType != playerMiniGame || agent.GetPlayerData<PlayerData>().Team == myTeam;
                },
                //ShowingIndicatorHighlighted
                agent => agent.Player == null ? EnemyBotColourHighlight : 
                    (agent.GetPlayerData<BattlegroundsPlayerData>().Squad > 0 && agent.GetPlayerData<BattlegroundsPlayerData>().Squad ==
                    Network.MyPlayer.Get<BattlegroundsPlayerData>().Squad) ? SquadColorHighlighted : PlayerNameColor,
                //showIndicator
                agent => 
                {
                    // Players in the local player's squad, above 0, get the squad color and other
                    // players get white at alpha 204; agents with no Player get the bot color.
                    if (agent.Player != null)
                    {
                        if (agent.GetPlayerData<BattlegroundsPlayerData>().Squad > 0 && agent.GetPlayerData<BattlegroundsPlayerData>().Squad ==
                            Network.MyPlayer.Get<BattlegroundsPlayerData>().Squad)
                            return SquadColor;
                        return global::BelroTo.Sdk.Color.White.Alpha(204).Value;
                    }
                    
                    return EnemyBotColour;
                },
                agent => agent.Player == null ? EnemyBotNameColour : global::BelroTo.Sdk.Color.White.Value);
        }
    }
}
