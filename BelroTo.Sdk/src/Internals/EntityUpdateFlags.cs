/*
 * Bit flags naming which parts of an entity need updating. There are seven distinct bits, from 1
 * to 64, and every other member is an alias or a combination of them. Aliases share bits, so
 * testing one alias with HasFlag also matches every sibling that has the same value.
 */
using System;

namespace BelroTo.Sdk.Internals
{
	[Flags]
	public enum EntityUpdateFlags : uint
	{
		None = 0u,
		Models = 1u,
		Bodies = 2u,
		Decals = 4u,
		Lights = 8u,
		PhysicsInteractions = 16u,

		// Members callers use; the ones set to an existing member are other spellings of it
		Transform = 32u,
		Bounds = 64u,
		Model = Models,
		ModelInstances = Models,
		AnimatedModels = Models,
		Animation = Models,
		AnimationChange = Models,
		Body = Bodies,
		Physics = Bodies,
		AddRemoveBodyInstance = Bodies,
		PhysicsMaterials = Bodies,
		Geometry = Bodies,
		Decal = Decals,
		Light = Lights,
		AttributeLight = Lights,
		AddRemoveLightInstance = Lights,
		PhysicsChange = PhysicsInteractions,
		Transforms = Transform,
		TRANSFORM = Transform,
		PositionOnly = Transform,
		Scaling = Transform,
		ModelInstanceTransform = Transform,
		UpdateBounds = Bounds,
		UpdateBoundingVolume = Bounds,
		BoundingVolumeChange = Bounds,
		/// <summary>
		/// Default and Added both equal 15 (1 | 2 | 4 | 8). They leave out PhysicsInteractions,
		/// Transform and Bounds.
		/// </summary>
		Default = Models | Bodies | Decals | Lights,
		Added = Models | Bodies | Decals | Lights,
		/// <summary>
		/// Full is 127, the union of all seven distinct bits.
		/// </summary>
		Full = Models | Bodies | Decals | Lights | PhysicsInteractions | Transform | Bounds,
		/// <summary>
		/// Static, Scene and AllowRealtimeUsage are 0. OR-ing them into a value changes nothing,
		/// and HasFlag with any of them returns true.
		/// </summary>
		Static = None,
		Scene = None,
		AllowRealtimeUsage = None,
	}
}
