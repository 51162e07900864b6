/*
 * Static helpers for a game mod that place debug visuals, cast rays against props and query props
 * by distance. Arrow markers are cached per string key in ArrowPosition and boundary wireframes
 * per entity in _storedBounds, so repeated calls reuse or replace them, and RemoveArrow tears
 * arrows down. Ray queries first test a prop's physics box in its local frame, then walk every
 * triangle of every model instance and LOD to pick the nearest hit. Props spawned through
 * SpawnTempProp stay in TempProp until RemoveTempProps processes and clears them. Remaining
 * helpers compute mesh volume, bend meshes along a chain of transforms, tint models and build bare
 * entities.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using BelroTo.Mod;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal static class PropsHelper
    {
        public const int LeftBottomIndex = 5;
        public const int RightUpperIndex = 6;
        public const int LeftUpperIndex = 7;
        public const int RightBottomIndex = 8;

        /// <summary>
        /// Props spawned by SpawnTempProp; RemoveTempProps walks this list and then empties it, so
        /// entries live until that call.
        /// </summary>
        public static List<Prop> TempProp = new List<Prop>();

        /// <summary>
        /// Arrow entities keyed by the caller's reference string; SetArrowPosition reuses an entry
        /// while its entity still has a Scene and recreates it otherwise.
        /// </summary>
        public static Dictionary<string, Entity> ArrowPosition =
            new Dictionary<string, Entity>();



        /// <summary>
        /// Returns the arrow for reference, creating it from the prop template when needed, then
        /// moves it to pos, optionally tints it and optionally rescales it. On a dedicated server
        /// nothing is created and null is returned. A color of 0 or null leaves the current tint,
        /// and a scale of zero or less leaves the instance transforms as they are.
        /// </summary>
        public static Entity SetArrowPosition(string reference, Transform pos, uint? color = 0, string prop = "/mod/adjustment/Arrow", float scale = -1)
        {
            if (Game.IsDedicatedServer)
                return null;
            // An entry whose entity has lost its scene counts as gone; its key is removed first so
            // the Add below does not throw on a duplicate key.
            if (!ArrowPosition.ContainsKey(reference) || ArrowPosition[reference].Scene == null)
            {
                if (ArrowPosition.ContainsKey(reference))
                    ArrowPosition.Remove(reference);

                ArrowPosition.Add(reference,SuperKludge.CreateVisualEntityFromPropTemplate(prop, pos));
                // Each model instance gets its own copy of its model, so the tinting below changes
                // only this arrow and not the shared template model.
                for (int i = 0; i < ArrowPosition[reference].ModelInstanceCount; ++i)
                    ArrowPosition[reference].SetModelInstanceModel(i, Assets.GetCopy(ArrowPosition[reference].GetModelInstanceModel(i)));



            }
            ArrowPosition[reference].Position = pos;
            if (color.HasValue && color.Value != 0)
            {
                for (int i = 0; i < ArrowPosition[reference].ModelInstanceCount; ++i)
                {
                    // Takes byte i of color counting from the most significant end and places it
                    // at bit offset 8*i. For 0xAABBCCDD, instance 0 gets 0x000000AA, instance 1
                    // gets 0x0000BB00, instance 2 gets 0x00CC0000 and instance 3 gets 0xDD000000.
                    // C# masks a uint shift count to five bits, so a fifth instance shifts by 32
                    // as by 0 and repeats the instance 0 value.
                    uint tint = color.Value << (8 * i) >> 24 << (8 * i);

                    ArrowPosition[reference].GetModelInstanceModel(i).SetTint(0, 0, tint);


                }
            }
                
            // Replaces each instance transform with a plain scaled identity, so any offset or
            // rotation the template gave an instance is dropped.
            if(scale > 0)
                for (int i = 0; i < ArrowPosition[reference].ModelInstanceCount; ++i)
                    ArrowPosition[reference].SetModelInstanceTransform(i, Transform.Identity.Scale(scale));


            return ArrowPosition[reference];
        }


        /// <summary>
        /// Wireframe entities keyed by the entity they outline; the dictionary is created on the
        /// first overwriting call to ShowBoundary.
        /// </summary>
        static Dictionary<Entity, Entity> _storedBounds = null;

        /// <summary>
        /// Draws a wireframe around the entity's bounding volume in world space. With overwriteOld
        /// the previous wireframe for the same entity is detached and disposed, and the new one is
        /// stored in its place; without it the result is not tracked and the caller must remove it.
        /// </summary>
        internal static Entity ShowBoundary(Entity entity, bool overwriteOld = true)
        {
            Entity entityOld;

            if (overwriteOld)
            {
                if (_storedBounds == null)
                    _storedBounds = new Dictionary<Entity, Entity>();
                
                if (_storedBounds.TryGetValue(entity, out entityOld))
                {
                    entityOld.Scene = null;
                    entityOld.Dispose();
                }
            }

            // GetCorners yields min, (minX,maxY,maxZ), (maxX,minY,minZ) and max, which are passed
            // here as lowerLeft, lowerRight, upperLeft and upperRight.
            Vector3[] cor = GetCorners(entity);
            entityOld  = ShowBoundary(cor[0], cor[1],cor[2],cor[3]);
            if(overwriteOld)
                _storedBounds[entity] = entityOld;
            return entityOld;


        }
        /// <summary>
        /// Builds a wireframe box from a copy of the cube mesh by snapping each vertex to one of
        /// the four given corners. Working on the copy keeps the shared cube asset unchanged; the
        /// new entity is added to World.Scene before it is returned.
        /// </summary>
        internal static Entity ShowBoundary(Vector3 lowerLeft, Vector3 lowerRight, Vector3 upperLeft, Vector3 upperRight, uint color = uint.MaxValue)
        {
            var line = new Entity();
            line.Scene = World.Scene;
            var material = Assets.Get<Material>("/mod/x-misc/wireframe_ui");
            var mesh = Assets.GetCopy(Assets.Get<Mesh>("/mod/x-misc/guinea_cube/guinea_cube"));

            for (int i = 0; i < mesh.Vertices.Count; ++i)
            {
                var meshVertex = mesh.Vertices[i];
                // A vertex's X sign picks the left or right pair and its Y sign picks the lower or
                // upper corner of that pair, for both X and Y. Z alone chooses lowerLeft.Z when
                // negative and upperRight.Z otherwise, so a vertex at (-1,1,1) gets upperLeft.X,
                // upperLeft.Y and upperRight.Z.
                meshVertex.Position = new Vector3(meshVertex.Position.X < 0 ? meshVertex.Position.Y < 0 ? lowerLeft.X : upperLeft.X : meshVertex.Position.Y < 0 ? lowerRight.X : upperRight.X, meshVertex.Position.X < 0 ? meshVertex.Position.Y < 0 ? lowerLeft.Y : upperLeft.Y : meshVertex.Position.Y < 0 ? lowerRight.Y : upperRight.Y, meshVertex.Position.Z < 0 ? lowerLeft.Z : upperRight.Z);


                mesh.Vertices[i] = meshVertex;
            }
            var model = new Model();
            // A single LOD with range 0 to 100000 holds the one part added next.
            model.AddLod(new Vector2(0, 100000));
            model.AddPart(0, mesh, material, color);
            // Mesh, model and entity are finished in this order, each after the changes that feed
            // the next.
            mesh.EndUpdate(MeshUpdateFlags.All);
            model.EndUpdate(ModelUpdateFlags.Lods);
            line.AddModelInstance(model, Transform.Identity);
            line.EndUpdate(EntityUpdateFlags.ModelInstances);
            return line;
        }


        /// <summary>
        /// Sums the signed volumes of the tetrahedra spanned by the origin and each triangle; for a
        /// closed mesh the parts outside the surface cancel, and the total is the enclosed volume.
        /// Indices are read as consecutive triples, one triangle each. The absolute value removes
        /// the sign that comes from the winding direction.
        /// </summary>
        public static float MeshVolume(Mesh mesh)
        {
            float volumeSum = 0;
            for (int i = 0; i < mesh.Indices.Count; i += 3)
            {
                var p1 = mesh.Vertices[(int) mesh.Indices[i]].Position;
                var p2 = mesh.Vertices[(int) mesh.Indices[i + 1]].Position;
                var p3 = mesh.Vertices[(int) mesh.Indices[i + 2]].Position;


                volumeSum += SignedVolumeOfTriangle(p1, p2, p3);

            }

            return Math.Abs(volumeSum);
        }

        /// <summary>
        /// Returns one sixth of the scalar triple product p1·(p2×p3), written out as six products.
        /// For p1=(1,0,0), p2=(0,1,0) and p3=(0,0,1) only v123 is non-zero, which gives 1/6;
        /// swapping any two points flips the sign.
        /// </summary>
        private static float SignedVolumeOfTriangle(Vector3 p1, Vector3 p2, Vector3 p3)
        {
            float v321 = p3.X * p2.Y * p1.Z;
            float v231 = p2.X * p3.Y * p1.Z;
            float v312 = p3.X * p1.Y * p2.Z;
            float v132 = p1.X * p3.Y * p2.Z;
            float v213 = p2.X * p1.Y * p3.Z;
            float v123 = p1.X * p2.Y * p3.Z;
            return (1.0f / 6.0f) * (-v321 + v231 + v312 - v132 - v213 + v123);
        }

        /// <summary>
        /// Axis-aligned variant: each cube vertex moves to min or max on each axis by the sign of
        /// its coordinate, so a vertex at (-1,1,-1) lands on (min.X, max.Y, min.Z).
        /// </summary>
        public static Entity ShowBoundary(Vector3 min, Vector3 max, uint color = uint.MaxValue)
        {
            var line = new Entity();
            line.Scene = World.Scene;
            var material = Assets.Get<Material>("/mod/x-misc/wireframe_ui");
            var mesh = Assets.GetCopy(Assets.Get<Mesh>("/mod/x-misc/guinea_cube/guinea_cube"));
            
            for (int i = 0; i < mesh.Vertices.Count; ++i)
            {
                var meshVertex = mesh.Vertices[i];
                meshVertex.Position.X = meshVertex.Position.X < 0 ? min.X : max.X;
                meshVertex.Position.Y = meshVertex.Position.Y < 0 ? min.Y : max.Y;
                meshVertex.Position.Z = meshVertex.Position.Z < 0 ? min.Z : max.Z;

                mesh.Vertices[i] = meshVertex;
            }
            var model = new Model();
            model.AddLod(new Vector2(0, 100000));
            model.AddPart(0, mesh, material, color);
            mesh.EndUpdate(MeshUpdateFlags.All);
            model.EndUpdate(ModelUpdateFlags.Lods);
            line.AddModelInstance(model, Transform.Identity);
            line.EndUpdate(EntityUpdateFlags.ModelInstances);
            return line;
        }

        /// <summary>
        /// With no key, every arrow is removed and the cache cleared. With a key, the entity is
        /// removed only while it still has a scene, but the key is dropped either way so the next
        /// SetArrowPosition builds a fresh arrow; an unknown key does nothing.
        /// </summary>
        public static void RemoveArrow(string key = null)
        {
            if (key == null)
            {
                foreach (Entity entity in ArrowPosition.Values)
                    SuperKludge.RemoveEntity(entity);
                ArrowPosition.Clear();
            }
            else if (ArrowPosition.ContainsKey(key))
            {
                var arrow = ArrowPosition[key];
                if(arrow.Scene != null)
                    SuperKludge.RemoveEntity(arrow);
                ArrowPosition.Remove(key);
            }
        }

        /// <summary>
        /// Runs the triangle test on prop.Entity with the given maxDistance.
        /// </summary>
        internal static Transform? FindPropIntersection(Transform transform, Prop prop, bool local = false, float maxDistance = -1)
        {
            return FindPropIntersection( transform, prop.Entity, maxDistance);
        }



        /// <summary>
        /// Returns only the model instance index of the nearest hit, or -1 when the ray hits
        /// nothing.
        /// </summary>
        internal static int FindPropIntersectionModel(Transform transform, Entity entity, float maxDistance = -1)
        {
            int modelinst;
            FindPropIntersection(transform, entity, out modelinst, maxDistance);
            return modelinst;
        }

        internal static Transform? FindPropIntersection(Transform transform, Entity entity, float maxDistance = -1)
        {
            int i;
            return FindPropIntersection(transform, entity, out i, maxDistance);
        }

        /// <summary>
        /// Casts a ray along transform.Forward from transform.Translation against every triangle of
        /// every part of every LOD of every model instance, and keeps the hit nearest the ray
        /// origin. Returns a transform at that point, looking along the hit triangle's normal and
        /// turned by -90 degrees, and sets modelInt to the hit instance; otherwise it returns null
        /// and modelInt stays -1.
        /// </summary>
        internal static Transform? FindPropIntersection(Transform transform, Entity entity, out int modelInt, float maxDistance = -1)
        {
            modelInt = -1;

            // Distances are compared squared, so this start value of 1e8 discards hits 10000 or
            // more units from the ray origin.
            float shortestDistance = 100000000.0f;
            Vector3 nearestIntersectionPoint = new Vector3();
            Vector3 triangleNormal = new Vector3();

            bool CheckedSuccessfully = false;
            for (int modelIndex = 0; modelIndex < entity.ModelInstanceCount; ++modelIndex)
            {
                Transform modelTransform = entity.GetModelInstanceTransform(modelIndex);
                Model model = entity.GetModelInstanceModel(modelIndex);

                // Every LOD is tested, not just one, so the nearest hit can come from any LOD's
                // mesh.
                for (int i = 0; i < model.LodCount; ++i)
                {
                    int partCount = model.GetPartCount(i);
                    for (int partIndex = 0; partIndex < partCount; ++partIndex)
                    {
                        Mesh mesh = model.GetMesh(i, partIndex);
                        var meshIndices = mesh.Indices;
                        for (int indexIndex = 0; indexIndex < meshIndices.Count; indexIndex += 3)
                        {
                            var a = mesh.Vertices[(int) meshIndices[indexIndex]].Position;
                            var b = mesh.Vertices[(int) meshIndices[indexIndex + 1]].Position;
                            var c = mesh.Vertices[(int) meshIndices[indexIndex + 2]].Position;

                            // Vertices go from mesh space through the instance transform and then
                            // the entity transform, into the space where the ray is given.
                            a = modelTransform.ParentPos(a);
                            b = modelTransform.ParentPos(b);
                            c = modelTransform.ParentPos(c);

                            a = entity.Position.ParentPos(a);
                            b = entity.Position.ParentPos(b);
                            c = entity.Position.ParentPos(c);

                            Vector3? intersectionPoint = GeomHelper.TriangleIntersection3D(a, b, c,
                                    transform.Forward, transform.Translation, maxDistance);
                            if (intersectionPoint != null)
                            {
                                Vector3 ip = intersectionPoint.Value;
                                float lengthSquared = (ip - transform.Translation).LengthSqr();
                                Vector3 normal = GeomHelper.CalculateNormal(a, b, c);

                                if (lengthSquared < shortestDistance)
                                {
                                    shortestDistance = lengthSquared;
                                    CheckedSuccessfully = true;
                                    nearestIntersectionPoint = ip;
                                    triangleNormal = normal;
                                    modelInt = modelIndex;
                                }
                            }

                        }
                    }
                }

            }
            if (CheckedSuccessfully)
            {
                Transform success = new Transform(nearestIntersectionPoint);
                success = success.LookTo(triangleNormal).RotateRight(Mathf.Radians(-90));
                return success;
            }

            return null;
        }

        /// <summary>
        /// Coarse test: the ray is moved into the prop's frame with scaling removed, then a segment
        /// from its origin to distance units along Forward is checked against the box
        /// boxMin..boxMax. The box must therefore be in the prop's unscaled local space;
        /// ReturnPropByRaycast passes the blueprint's physics bounding volume.
        /// </summary>
        internal static bool FindBasicPropIntersection(Transform transform, Prop p, Vector3 boxMin, Vector3 boxMax, float distance = 10000)
        {
            Transform pt, mb;
            pt = p.Position;
            pt = pt.ClearScaling();
            transform = pt.Local(transform);
            mb = transform.TranslateForward(distance);

            return GeomHelper.CheckLineBox(boxMin, boxMax, transform.Translation, mb.Translation);
        }

        /// <summary>
        /// Uses the same frame change and segment as FindBasicPropIntersection, but returns
        /// GeomHelper's squared line-to-box distance instead of a yes or no.
        /// </summary>
        internal static float FindBasicPropIntersectionLengthSq(Transform transform, Prop p, Vector3 boxMin, Vector3 boxMax, float distance = 10000)
        {
            Transform pt, mb;
            pt = p.Position;
            pt = pt.ClearScaling();
            transform = pt.Local(transform);
            mb = transform.TranslateForward(distance);

            return GeomHelper.LineBoxDistanceSq(boxMin, boxMax, transform.Translation, mb.Translation);
        }

        /// <summary>
        /// Nearest matching prop, or null when none passes the filters.
        /// </summary>
        internal static Prop FindClosestProp(this Transform transform, float distance = -1, string propName = null, bool byBoundingBox = false)
        {
            return FindClosestProps(transform, distance, propName, byBoundingBox).FirstOrDefault();
        }

        /// <summary>
        /// Collects props whose name matches propName (any name when it is null) and whose squared
        /// distance to transform's position is under the squared limit, then orders them nearest
        /// first. A negative distance means no limit; a distance of 0 stays 0, no prop can be under
        /// it, and the result is empty. byBoundingBox measures to the world position of the visual
        /// bounding volume's center instead of the prop's origin.
        /// </summary>
        internal static IEnumerable<Prop> FindClosestProps(this Transform transform, float distance = -1, string propName = null, bool byBoundingBox = false)
        {
            // The limit is squared once here so it compares directly with LengthSqr below; a limit
            // of 5 becomes 25.
            if (distance > 0)
                distance = distance * distance;

            Dictionary<Prop, float> distances = new Dictionary<Prop, float>();
            foreach (Prop p in World.Props)
                if (propName == null || propName == Helper.Name(p))
                {
                    var pos = p.Position.Translation;
                    if (byBoundingBox)
                        pos = p.Position.ParentPos(p.Blueprint.VisualBoundingVolume.Center);
                    float sqrDistance =  (transform.Translation - pos).LengthSqr();

                    if (distance < 0 || sqrDistance < distance)
                        distances.Add(p, sqrDistance);

                }


            // The dictionary is filled when the method is called, while the ordering runs only
            // when the result is enumerated.
            return from x in distances orderby x.Value select x.Key;

        }

        /// <summary>
        /// Like FindClosestProp but filters by blueprint with ==, so the default null blueprint
        /// matches only props whose Blueprint is null. Returns null when nothing is in range.
        /// </summary>
        internal static Prop FindClosestPropByBlueprint(this Transform transform, float distance = -1, Blueprint blueprint = null, bool byBoundingBox = false)
        {
            if (distance > 0)
                distance = distance * distance;

            Dictionary<Prop, float> distances = new Dictionary<Prop, float>();
            foreach (Prop p in World.Props.Where(x => x.Blueprint == blueprint))
            {
                var pos = p.Position.Translation;
                if (byBoundingBox)
                    pos = p.Position.ParentPos(p.Blueprint.VisualBoundingVolume.Center);

                float sqrDistance = (transform.Translation - pos).LengthSqr();

                if (distance < 0 || sqrDistance < distance)
                    distances.Add(p, sqrDistance);

            }
            if (distances.Count == 0)
                return null;
            return (from x in distances orderby x.Value select x.Key).FirstOrDefault();

        }

        /// <summary>
        /// Uses the same blueprint filter and distance rules, but returns every match, nearest
        /// first.
        /// </summary>
        internal static IEnumerable<Prop> FindClosestPropsByBlueprint(this Transform transform, float distance = -1, Blueprint blueprint = null, bool byBoundingBox = false)
        {
            if (distance > 0)
                distance = distance * distance;

            Dictionary<Prop, float> distances = new Dictionary<Prop, float>();
            foreach (Prop p in World.Props.Where(x => x.Blueprint == blueprint))
            {
                var pos = p.Position.Translation;
                if (byBoundingBox)
                    pos = p.Position.ParentPos(p.Blueprint.VisualBoundingVolume.Center);

                float sqrDist = (transform.Translation - pos).LengthSqr();

                if (distance < 0 || sqrDist < distance)
                    distances.Add(p, sqrDist);

            }


            return from x in distances orderby x.Value select x.Key;

        }

        /// <summary>
        /// Spawns the prop and records it in TempProp so that RemoveTempProps will process it
        /// later.
        /// </summary>
        internal static Prop SpawnTempProp(Transform pos, string p)
        {

            Prop prop = SuperKludge.SpawnProp(pos, p);
            TempProp.Add(prop);
            return prop;
        }

        /// <summary>
        /// First detaches every projectile key queued in Combat.ProjectilesToRemove and empties
        /// that queue, then processes the temporary props and clears TempProp.
        /// </summary>
        internal static void RemoveTempProps()
        {
            foreach (var projectile in Combat.ProjectilesToRemove)
                projectile.Key.Scene = null;
            Combat.ProjectilesToRemove.Clear();

            foreach (Prop p in TempProp)
            {
                // A valid damaged thick wall gets an intact stronghold_wall_thick spawned at its
                // position.
                if(p.Valid)
                    if (Helper.Name(p) == "stronghold_wall_thick_damaged")
                    {
                        SuperKludge.SpawnProp(p.Position, "stronghold_wall_thick");
                    }
                // The else below belongs to the name check just above it. A valid upgrade_a wall
                // is moved 50 along Z by TranslateZ and kept, while every other valid prop is
                // removed, including a damaged wall after its replacement spawns.
                if (p.Valid)
                    if (Helper.Name(p) == "stronghold_wall_thin_upgrade_a")
                    {
                        p.Position = p.Position.TranslateZ(50);
                    }
                else if(p.Valid)
                    p.Remove(false);

            }
            TempProp.Clear();
        }

        /// <summary>
        /// Returns the hit prop nearest the camera. Each prop must pass the physics-box segment
        /// test and then the triangle test, and the props that pass are ranked by the distance from
        /// the hit point to Camera.ViewerPosition, not to the ray origin. Returns null when nothing
        /// is hit or when the top prop is no longer Valid.
        /// </summary>
        public static Prop ReturnPropByRaycast(Transform ray, float maxDistance = 10000)
        {

            Dictionary<Prop, float> props = new Dictionary<Prop, float>();
            foreach (var prop in World.Props)
            {
                if (FindBasicPropIntersection(ray, prop, prop.Blueprint.PhysicsBoundingVolume.Min,
                    prop.Blueprint.PhysicsBoundingVolume.Max, maxDistance))
                {
                    var intersectionLength = FindPropIntersection(ray, prop, false, maxDistance);
                    if(intersectionLength != null)
                        props.Add(prop,
                            TransformHelper.GetDistance(intersectionLength.Value, Camera.ViewerPosition));
                }
            }

            if (props.Count > 0)
            {
                var result = props.OrderBy(kvp => kvp.Value).First().Key;
                if (result.Valid)
                    return result;
            }

            return null;
        }

        /// <summary>
        /// Returns four of the eight physics-box corners, in the order back upper right, back lower
        /// right, front lower left, front upper left, mapped through the position after
        /// TransformHelper.TurnPositionUpright.
        /// </summary>
        public static Vector3[] GetPropBox(Blueprint blueprint, Transform position)
        {

            Transform turned = TransformHelper.TurnPositionUpright(position);

            Vector3[] boundingBox = new[]
            {
                turned.ParentPos(blueprint.PhysicsBoundingVolume.BackUpperRight),
                turned.ParentPos(blueprint.PhysicsBoundingVolume.BackLowerRight),
                turned.ParentPos(blueprint.PhysicsBoundingVolume.FrontLowerLeft),
                turned.ParentPos(blueprint.PhysicsBoundingVolume.FrontUpperLeft)
            };

            return boundingBox;
        }

        /// <summary>
        /// Returns the same four corners in the same order, left in blueprint space.
        /// </summary>
        public static Vector3[] GetLocalPropBox(Blueprint blueprint)
        {

            Vector3[] boundingBox = new[]
            {
                blueprint.PhysicsBoundingVolume.BackUpperRight,
                blueprint.PhysicsBoundingVolume.BackLowerRight,
                blueprint.PhysicsBoundingVolume.FrontLowerLeft,
                blueprint.PhysicsBoundingVolume.FrontUpperLeft
            };

            return boundingBox;
        }

        /// <summary>
        /// Bends a copy of mesh along the chain of transforms in take. A vertex's Y, clamped to
        /// 0..length, picks a point along the chain, the blended frame there carries the vertex's X
        /// and Z offset, and pos maps the result out. With fewer than two transforms an error is
        /// logged and the input mesh is returned without a copy.
        /// </summary>
        public static Mesh AdjustMeshVerticesToLine(Mesh mesh, List<Transform> take, float length, Transform pos)
        {
            if (take.Count <= 1)
            {
                DebugMessage.Add("ERROR - only one transform, nothing to do here");
                return mesh;
            }

            mesh = Assets.GetCopy(mesh);
            Transform mainTransform = take[0];
            // Every frame becomes relative to the first, so pos alone decides where the finished
            // mesh sits.
            take = take.Select(mainTransform.Local).ToList();
            

            // Y units per segment. With length 9 and 5 transforms, stride is 2; Y 5 gives val 2.5,
            // so take[2] and take[3] are blended half and half, while Y 9 gives val 4.5, which is
            // at or past the last index 4 and uses take.Last().
            float stride = (length + 1) / take.Count;
            for (int verti = 0; verti < mesh.Vertices.Count; verti++)
            {
                var vert = mesh.Vertices[verti];
                // Values just inside either end, and any beyond them, snap to exactly 0 or length.
                if (vert.Position.Y < 0.0001f)
                    vert.Position = new Vector3(vert.Position.X, 0,
                        vert.Position.Z);
                if (vert.Position.Y > length - 0.0001f)
                    vert.Position = new Vector3(vert.Position.X, length,
                        vert.Position.Z);
                float val = vert.Position.Y / stride;
                int vali = (int)val;
                float valf = val - vali;

                Transform transform;

                // Inside the chain, the rotation axes and the translation of the two neighbouring
                // frames are blended linearly by valf.
                if (val >= take.Count - 1)
                    transform = take.Last();
                else if (val < 0)
                    transform = take.First();
                else
                    transform =
                        new Transform(
                            Quaternion.FromVectors(
                                take[vali].Right * (1 - valf) + take[(vali + 1)].Right * (valf),
                                take[vali].Forward * (1 - valf) + take[(vali + 1)].Forward * (valf),
                                take[vali].Up * (1 - valf) + take[(vali + 1)].Up * (valf)),
                            take[vali].Translation * (1 - valf) + take[(vali + 1)].Translation * (valf));

                // Taking the vertex relative to the first frame moved to height Y leaves only its
                // offset across the axis, which the blended frame then places.
                var startFrameAtY = take.First().ReplaceTranslation(new Vector3(0, vert.Position.Y, 0));

                var result = startFrameAtY.LocalPos(vert.Position);

                vert.Position = transform.ParentPos(result);
                vert.Position = pos.ParentPos(vert.Position);

                mesh.Vertices[verti] = vert;
            }
            mesh.EndUpdate(MeshUpdateFlags.All);
            return mesh;
        }

        /// <summary>
        /// Tints every part of every LOD with one value, either 0 or uint.MaxValue depending on
        /// whether MathHelper.GetRandomNumber(2) returns 0. A reference model is copied first so
        /// the shared asset keeps its tint, so the returned model may not be the argument.
        /// </summary>
        public static Model ColorModel(Model model)
        {
            if (model.IsReference)
            {
                model = Assets.GetCopy(model);
            }
            uint[] ty =
            {
                        MathHelper.GetRandomNumber(2) == 0 ? 0 : uint.MaxValue,


                    (uint)(MathHelper.GetRandomNumber(0, uint.MaxValue)),
                    (uint)(MathHelper.GetRandomNumber(0, uint.MaxValue)),
                    (uint)(MathHelper.GetRandomNumber(0, uint.MaxValue)),
                    (uint)(MathHelper.GetRandomNumber(0, uint.MaxValue)),
                    (uint)(MathHelper.GetRandomNumber(0, uint.MaxValue)),
                    (uint)(MathHelper.GetRandomNumber(0, uint.MaxValue)),
                    (uint)(MathHelper.GetRandomNumber(0, uint.MaxValue)),
                    (uint)(MathHelper.GetRandomNumber(0, uint.MaxValue)),
                    (uint)(MathHelper.GetRandomNumber(0, 4294967295))
            };
            for (int l = 0; l < model.LodCount; ++l)
            {
                for (int i = 0; i < model.GetPartCount(l); ++i)
                    model.SetTint(l, i, ty[0]);
            }
            return model;
        }



        /// <summary>
        /// Returns four of the entity's eight bounding corners in world space: min,
        /// (minX,maxY,maxZ), (maxX,minY,minZ) and max. This is the layout the entity overload of
        /// ShowBoundary passes to the corner-based wireframe.
        /// </summary>
        public static Vector3[] GetCorners(Entity entity)
        {
            Vector3[] boundingBox = new[]
                {
                    entity.Position.ParentPos(new Vector3(entity.BoundingVolume.Min.X, entity.BoundingVolume.Min.Y, entity.BoundingVolume.Min.Z)),
                    entity.Position.ParentPos(new Vector3(entity.BoundingVolume.Min.X,entity.BoundingVolume.Max.Y, entity.BoundingVolume.Max.Z)),
                    entity.Position.ParentPos(new Vector3(entity.BoundingVolume.Max.X, entity.BoundingVolume.Min.Y, entity.BoundingVolume.Min.Z)),
                    entity.Position.ParentPos(new Vector3(entity.BoundingVolume.Max.X, entity.BoundingVolume.Max.Y, entity.BoundingVolume.Max.Z)),
                };

            return boundingBox;
        }





        /// <summary>
        /// Picks two far-apart points and a center that resists outliers. The center starts as the
        /// plain mean and becomes the mean of the 80 percent of points closest to it; with 10
        /// points that is the 8 nearest. Minimum is the point farthest from that center, and
        /// maximum is the point farthest from minimum. The list needs at least two points, since
        /// (int)(count*0.8) must be at least one for Aggregate and the division.
        /// </summary>
        public static Vector3[] GetExtremePoints(List<Vector3> points)
        {
            var center = points.Aggregate((a, b) => a + b) / points.Count;
            center = points.OrderBy(n => (n - center).LengthSqr()).Take((int) (points.Count*0.8f)).Aggregate((a, b) => a + b) /
                     (int) (points.Count*0.8f);

            var minimum = points.OrderBy(n => (n - center).LengthSqr()).Last();

            var maximum = points.OrderBy(n => (n - minimum).LengthSqr()).Last();


            return new[] { minimum, center, maximum };
        }

        /// <summary>
        /// Lazily yields the mesh of every part of every LOD of every model in the blueprint, with
        /// models as the outer loop.
        /// </summary>
        public static IEnumerable<Mesh> IterateBlueprintParts(Blueprint blueprint)
        {

            for (int m = 0; m < blueprint.ModelCount; m++)
            {
                var model = blueprint.GetModel(m);
                for (int i = 0; i < model.LodCount; i++)
                {
                    var range = model.GetLodDistances(i);
                    int partCount = model.GetPartCount(i);
                    for (int j = 0; j < partCount; j++)
                        yield return model.GetMesh(i, j);
                }
            }
        }

        /// <summary>
        /// Creates an entity in World.Scene holding one empty model with a single LOD spanning 0 to
        /// 100000; callers add parts to LOD 0 of instance 0.
        /// </summary>
        public static Entity CreateEntity()
        {
            Entity entity = new Entity
            {
                Scene = World.Scene
            };
            var mdl = new Model();
            mdl.AddLod(new Vector2(0, 100000));
            entity.AddModelInstance(mdl, Transform.Identity);

            return entity;
        }

        /// <summary>
        /// Adds mesh as a part of that LOD, using /core/default when material is null, then
        /// finishes the model and entity updates so the part is used.
        /// </summary>
        public static Entity CreateEntity(Mesh mesh, Material material = null, uint color = uint.MaxValue)
        {
            Entity entity = CreateEntity();
            entity.GetModelInstanceModel(0).AddPart(0, mesh, material ?? Assets.Get<Material>(@"/core/default"), color);
            entity.GetModelInstanceModel(0).EndUpdate(ModelUpdateFlags.Lods);

            entity.EndUpdate(EntityUpdateFlags.ModelInstances);

            return entity;
        }
    }
}
