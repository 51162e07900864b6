namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// The other call forms of the Scene queries: the hit as out where Scene takes it by ref and the
	/// other way round (C# cannot overload on ref against out, so these are extensions, which the
	/// compiler tries when no Scene method fits).
	/// </summary>
	public static class SceneExtensions
	{
		public static bool Raycast(this Scene scene, Vector3 origin, Vector3 direction, RaycastFlags flags, PhysicsFilter filter, out RaycastHit hit)
		{
			hit = default(RaycastHit);
			return scene.Raycast(origin, direction, flags, filter, ref hit);
		}

		/// <summary>
		/// With RaycastFlags.Position, so the hit's Position is filled.
		/// </summary>
		public static bool Raycast(this Scene scene, Vector3 origin, Vector3 direction, PhysicsFilter filter, out RaycastHit hit)
		{
			return Raycast(scene, origin, direction, RaycastFlags.Position, filter, out hit);
		}

		public static bool Raycast(this Scene scene, Vector3 origin, Vector3 direction, out RaycastHit hit, PhysicsFilter filter)
		{
			return Raycast(scene, origin, direction, RaycastFlags.Position, filter, out hit);
		}

		public static bool Overlap(this Scene scene, Shape shape, Transform transform, OverlapFlags flags, PhysicsFilter filter, out OverlapHit hit)
		{
			hit = default(OverlapHit);
			return scene.Overlap(shape, transform, flags, filter, ref hit);
		}

		public static bool Sweep(this Scene scene, Shape shape, Transform transform, Vector3 direction, SweepFlags flags, PhysicsFilter filter, ref SweepHit hit)
		{
			return scene.Sweep(shape, transform, direction, flags, filter, out hit);
		}
	}
}
