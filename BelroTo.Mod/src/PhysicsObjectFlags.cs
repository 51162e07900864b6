/*
 * Defines physics object categories as bit flags that combine with bitwise OR.
 */
using System;

namespace BelroTo.Mod
{
    [Flags]
    internal enum PhysicsObjectFlags : uint
    {
        None = 0U,
        Dynamic = ( 1U << 0 ),
		Static = ( 1U << 1 ),
		Terrain = ( 1U << 2 ),
		Objects = Dynamic | Static,
		/// <summary>
		/// Also includes Prop, which is declared further down; the value is 1 + 2 + 4 + 128 = 135.
		/// </summary>
		ObjectsAndTerrain = Dynamic | Static | Terrain | Prop,
		Weapon = ( 1U << 3 ),
		Shield = ( 1U << 4 ),
		WeaponsAndShields = Weapon | Shield,
		Projectile = ( 1U << 5 ),
        Hitbox = ( 1U << 6 ),
        Prop = ( 1U << 7 ),
        Agent = ( 1U << 8 ),
        All = 0xFFFFFFFF,

        // Other spellings callers use (TerrainHelper)
        Level = Static,
        /// <summary>
        /// Equals Objects, 3, which covers Dynamic and Static but not Terrain.
        /// </summary>
        Object = Objects
    }
}
