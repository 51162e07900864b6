/*
 * Raycast flags with only two distinct values, 0 and 1. Every alias below equals Position,
 * including names as different as All and Closest, so they cannot be told apart at runtime and
 * combining any of them yields 1.
 */
using System;

namespace BelroTo.Sdk.Internals
{
	[Flags]
	public enum RaycastFlags : int
	{
		/// <summary>
		/// None takes 0 because it is the first member and has no initializer.
		/// </summary>
		None,
		Position = 1,

		// Other spellings callers use
		Closest = Position,
		ClosestHit = Position,
		NearestOnly = Position,
		HitFirst = Position,
		Any = Position,
		All = Position,
		AllHits = Position,
		AllHitsAnyObject = Position,
		Default = Position,
		Distance = Position,
		Mesh = Position,
		Terrain = Position,
		StaticGeometry = Position,
		FilterBackfacing = Position,
		IncludeFarClipObjects = Position,
	}
}
