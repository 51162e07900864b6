/*
 * Builds a list of spawn points around an origin once, then hands them out at random without
 * repeats. The constructor grounds the origin and takes a square of candidates from
 * Helper.FillSquare. It drops each candidate to the ground and keeps it only if three tests pass:
 * it stays within maxHeightDiff of the origin's height, an upright capsule placed there overlaps
 * no terrain or prop, and a ray toward the origin hits none. GetSpawnPosition draws from a working
 * copy of that list and refills the copy once it is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod;

internal class SpawnpointPositions {
    public static readonly float r = 0.35f;
    public static readonly float z = 1.2f;
    public Vector3 Origin;

    private List<Vector3> _currentSpawnPositions = new List<Vector3>();
    private List<Vector3> _spawnpointPositions = new List<Vector3>();
    private readonly Random ran;

    public SpawnpointPositions(Vector3 origin, int radius = 5, int maxHeightDiff = 3) {
        ran = new Random();
        const float agentRadius = 0.35f;
        const float agentHeight = 1.2f;

        PhysicsFilter filter = PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.Terrain |
                                                            PhysicsObjectFlags.Prop);

        Origin = origin + Vector3.Up;
        Origin = GeomHelper.ToGround(Origin, filter);

        Material material = Assets.Get<Material>("/mod/x-misc/wireframe");

        List<Vector3> candidates = Helper.FillSquare(Origin, radius);
        // List.Remove deletes at most the first equal candidate and does nothing when no candidate
        // matches.
        candidates.Remove(new Vector3(origin.X, Origin.Y, 0));

        int counter = 0;

        CapsuleGeometry capsuleGeometry = new CapsuleGeometry(agentRadius,
                                                              new Vector3(0, 0, 0),
                                                              new Vector3(0, 0, agentHeight));
        Shape shape = new Shape(capsuleGeometry);
        shape.EndUpdate(ShapeUpdateFlags.VolumeProperties);

        OverlapHit overlapHit = default;
        RaycastHit raycastHit = default;

        for (int i = 0; i < candidates.Count; i++) {
            // Each candidate is raised 3 units on Z before ToGround, so grounding starts from
            // above the grid point.
            Vector3 point = candidates[i] + new Vector3(0, 0, 3);
            point = GeomHelper.ToGround(point, filter);

            // With Origin.Z = 10 and a grounded point at 13.5, the difference of 3.5 exceeds the
            // default 3, so that candidate is dropped.
            if (Math.Abs(point.Z - Origin.Z) > maxHeightDiff) {
                continue;
            }

            Entity entity = new Entity();

            // The point is lifted by half the capsule height plus 0.1 (0.7 here). That lifted
            // point is used for the overlap test and the raycast, and it is the position that gets
            // stored.
            point.Z += agentHeight / 2 + 0.1f;
            entity.Position = new Transform(point);

            bool isDedicatedServer = global::BelroTo.Sdk.Internals.Game.IsDedicatedServer;

            Transform agentTransform = new Transform(point);

            // Aiming at the origin at the same 0.7 lift makes Forward point from the candidate
            // toward the origin, and the raycast length below is the 2D distance between them.
            agentTransform = agentTransform.LookAt(Origin + new Vector3(0,
                                                                        0,
                                                                        agentHeight /
                                                                        2 +
                                                                        0.1f));

            bool notOverlaps = !World.Scene.Overlap(shape,
                                                    new Transform(point),
                                                    OverlapFlags.Default,
                                                    PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.Terrain |
                                                                                 PhysicsObjectFlags.Prop),
                                                    ref overlapHit);

            // This rejects a candidate whose horizontal distance to the origin is zero, such as
            // one directly above or below it.
            bool distanceAware = GeomHelper.GetDistance2D(point, Origin) > 0;

            bool notObstructed = !World.Scene.Raycast(point,
                                                      agentTransform.Forward *
                                                      GeomHelper.GetDistance2D(point, Origin),
                                                      RaycastFlags.Default,
                                                      PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.Terrain |
                                                                                   PhysicsObjectFlags.Prop),
                                                      ref raycastHit);

            if (notOverlaps && distanceAware && notObstructed) {
                counter++;
                _spawnpointPositions.Add(point);
            }
        }
    }

    /// <summary>
    /// Returns Origin when no candidate passed. Otherwise it works like a shuffled bag: with three
    /// stored points, three calls return each point once in random order, and the fourth call
    /// copies the full list again. Random.Next has an exclusive upper bound, so the index always
    /// falls inside the working copy.
    /// </summary>
    public Vector3 GetSpawnPosition() {
        if (_spawnpointPositions.Count == 0) {
            return Origin;
        }

        if (_currentSpawnPositions.Count == 0) {
            _currentSpawnPositions = _spawnpointPositions.ToList();
        }

        Vector3 result = _currentSpawnPositions[ran.Next(0, _currentSpawnPositions.Count)];

        _currentSpawnPositions.Remove(result);

        return result;
    }
}
