/*
 * Places a prop around a point with a random transform. It shifts the origin in X and Y, adds
 * small tilts for trees and bushes or several large rotations for rocks, then clamps X and Y to
 * the terrain's extent. All calls share one static Random.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Sdk.Internals;
using System;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.RandomPropsSpawner
{
    internal static class RandomSpawnerHelper
    {
        private static Random _random = new Random();

        public static Transform RandomizePropTransform(Vector3 origin, PropType type, int maxDistance)
        {
            // NextDouble returns a value in [0, 1), so each axis moves by 0 up to just under
            // maxDistance, and only in the positive direction. For example, maxDistance 10 with
            // draws 0.25 and 0.5 gives an offset of (2.5, 5, 0).
            var randx = (float)_random.NextDouble() * maxDistance;
            var randy = (float)_random.NextDouble() * maxDistance;
            var changes = new Vector3(randx, randy, 0);

            origin += changes;
            var transform = new Transform(origin);

            // Trees and bushes get a yaw up to 10 and two tilts up to 0.06 each. A type in both a
            // tree or bush group and the rock group gets both sets of rotations.
            if (type.Groups.Contains(GroupType.GroupTree) || type.Groups.Contains(GroupType.GroupBush))
            {
                var randangle = (float)_random.NextDouble() * 10;
                transform = transform.RotateUp(randangle);

                var randWind = (float)_random.NextDouble();
                transform = transform.RotateRight(randWind * 0.06f);
                randWind = (float)_random.NextDouble();
                transform = transform.RotateForward(randWind * 0.06f);
            }

            if (type.Groups.Contains(GroupType.GroupRock))
            {
                // reduce probability of 0 degree rotation by rotating more then once
                var randangle = (float)_random.NextDouble() * 100;
                transform = transform.RotateUp(randangle);
                randangle = (float)_random.NextDouble() * 100;
                transform = transform.RotateRight(randangle);
                randangle = (float)_random.NextDouble() * 100;
                transform = transform.RotateForward(randangle);
                randangle = (float)_random.NextDouble() * 100;
                transform = transform.RotateRight(randangle);
                randangle = (float)_random.NextDouble() * 100;
                transform = transform.RotateUp(randangle);
            }

            var finalTranslation = transform.Translation;

            // X and Y are held between Terrain.Offset and Offset plus MapSize, and Z is left as
            // computed. For example, with offset X 0 and MapSize 1000, an X of 1003 becomes 1000.
            finalTranslation.X = Math.Max(finalTranslation.X, World.Scene.Terrain.Offset.X);
            finalTranslation.X = Math.Min(finalTranslation.X, World.Scene.Terrain.Offset.X + global::BelroTo.Mod.MapHelper.MapSize);

            finalTranslation.Y = Math.Max(finalTranslation.Y, World.Scene.Terrain.Offset.Y);
            finalTranslation.Y = Math.Min(finalTranslation.Y, World.Scene.Terrain.Offset.Y + global::BelroTo.Mod.MapHelper.MapSize);

            return transform.ReplaceTranslation(finalTranslation);
        }
    }
}
