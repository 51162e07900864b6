/*
 * Defines four value-type handles for entity models, bodies, decals and lights, each wrapping one
 * 64-bit raw id. All four share the same shape: equality, hashing and string output work only from
 * that raw id. Two handles of the same type are interchangeable exactly when their ids match.
 * Handles of different types never compare equal, even with matching ids, because Equals checks
 * the exact type first.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BelroTo.Sdk.Internals {
	/// <summary>
	/// Explicit layout pins the struct to exactly 8 bytes with the ulong at offset 0, so its
	/// in-memory form is the raw id alone.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 8, Pack = 4)]
	public struct EntityModelId {
		/// <summary>
		/// Never assigned, so it holds the default value; a default(EntityModelId) or freshly
		/// declared handle compares equal to it.
		/// </summary>
		public static EntityModelId Invalid;

		[FieldOffset(0)]
		private ulong _id;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Profiling(ProfilingMode.Exclude)]
		public override bool Equals(object obj)
		{
			// The type test runs before the unboxing cast, so null or a boxed value of another
			// type, including another handle type with the same raw id, returns false instead of
			// throwing.
			return obj is EntityModelId && this == (EntityModelId)obj;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Profiling(ProfilingMode.Exclude)]
		public override int GetHashCode()
		{
			// Hashes the raw id only, matching Equals, so equal handles land in the same hash
			// bucket.
			return _id.GetHashCode();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Profiling(ProfilingMode.Exclude)]
		public override string ToString() {
			// Prints the raw id as a decimal number without the type name, so handles of different
			// types with the same id print alike.
			return _id.ToString();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Profiling(ProfilingMode.Exclude)]
		public static bool operator ==(EntityModelId a, EntityModelId b) {
			// Compares only the raw id; Equals and != both route through here, so changing this
			// comparison changes them too.
			return a._id == b._id;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Profiling(ProfilingMode.Exclude)]
		public static bool operator !=(EntityModelId a, EntityModelId b) {
			// Defined as the negation of == so the two operators cannot disagree.
			return !(a == b);
		}
	}

	/// <summary>
	/// Body handle with the same layout and id-only equality; no cross-type operator exists, so it
	/// cannot be compared with == against a model handle.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 8, Pack = 4)]
	public struct EntityBodyId {
		public static EntityBodyId Invalid;

		[FieldOffset(0)]
		private ulong _id;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Profiling(ProfilingMode.Exclude)]
		public override bool Equals(object obj)
		{
			return obj is EntityBodyId && this == (EntityBodyId)obj;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Profiling(ProfilingMode.Exclude)]
		public override int GetHashCode()
		{
			return _id.GetHashCode();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Profiling(ProfilingMode.Exclude)]
		public override string ToString()
		{
			return _id.ToString();
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Profiling(ProfilingMode.Exclude)]
		public static bool operator ==(EntityBodyId a, EntityBodyId b)
		{
			return a._id == b._id;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Profiling(ProfilingMode.Exclude)]
		public static bool operator !=(EntityBodyId a, EntityBodyId b)
		{
			return !(a == b);
		}
	}

	/// <summary>
	/// Decal handle with the same 8-byte layout and id-only equality as the other handles.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 8, Pack = 4)]
	public struct EntityDecalId {
		public static EntityDecalId Invalid;

		[FieldOffset(0)]
		private ulong _id;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Profiling(ProfilingMode.Exclude)]
		public override bool Equals(object obj)
		{
			return obj is EntityDecalId && this == (EntityDecalId)obj;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Profiling(ProfilingMode.Exclude)]
		public override int GetHashCode()
		{
			return _id.GetHashCode();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Profiling(ProfilingMode.Exclude)]
		public override string ToString() {
			return _id.ToString();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Profiling(ProfilingMode.Exclude)]
		public static bool operator ==(EntityDecalId a, EntityDecalId b) {
			return a._id == b._id;
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Profiling(ProfilingMode.Exclude)]
		public static bool operator !=(EntityDecalId a, EntityDecalId b) {
			return !(a == b);
		}
	}
	
	/// <summary>
	/// Light handle, the last of the four, with the same layout, default Invalid and equality rules
	/// as the others.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 8, Pack = 4)]
	public struct EntityLightId {
		public static EntityLightId Invalid;

		[FieldOffset(0)]
		private ulong _id;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Profiling(ProfilingMode.Exclude)]
		public override bool Equals(object obj)
		{
			return obj is EntityLightId && this == (EntityLightId)obj;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Profiling(ProfilingMode.Exclude)]
		public override int GetHashCode()
		{
			return _id.GetHashCode();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Profiling(ProfilingMode.Exclude)]
		public override string ToString() {
			return _id.ToString();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Profiling(ProfilingMode.Exclude)]
		public static bool operator ==(EntityLightId a, EntityLightId b) {
			return a._id == b._id;
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Profiling(ProfilingMode.Exclude)]
		public static bool operator !=(EntityLightId a, EntityLightId b) {
			return !(a == b);
		}
	}
}
