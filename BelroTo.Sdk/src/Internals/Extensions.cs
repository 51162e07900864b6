using System;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Pointer helpers the wrappers use before handing an object to the engine.
	/// </summary>
	public static class Extensions
	{
		/// <summary>
		/// A null object gives IntPtr.Zero, so an optional argument can be cleared on the native side.
		/// </summary>
		internal static IntPtr GetPtrOrNull(this PointerObject obj)
		{
			return obj == null ? IntPtr.Zero : obj.Ptr;
		}

		/// <summary>
		/// Throws for a null object and for one without a native handle.
		/// </summary>
		internal static IntPtr GetPtrOrThrow(this PointerObject obj)
		{
			if (obj == null)
				throw new ArgumentNullException(nameof(obj));

			var ptr = obj.Ptr;
			if (ptr == IntPtr.Zero)
				throw new InvalidOperationException("The object has no native handle.");
			return ptr;
		}
	}
}
