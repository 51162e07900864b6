/*
 * Base for managed wrappers around native objects that the engine reference-counts, reached
 * through the pointer the PointerObject base exposes as Ptr. Reference counts, user data, debug
 * tag and trace flags all live on the native side. Teardown goes through the sealed Delete
 * override.
 */
using System;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
	// This class is just a convenience wrapper around a resource ref counter
	// exposed by the SDK, however some object wrapper could also be implemented
	// without it and use the direct ref counter instead
	public abstract class ScriptingObject : PointerObject
	{
		/// <summary>
		/// A zero pointer is skipped, so AddRef and Release can be given an unset handle without
		/// reaching native code.
		/// </summary>
		internal static void AddRef(IntPtr ptr, bool weak)
		{
			if (ptr != IntPtr.Zero)
				INTL_AddRef(ptr);
		}

		internal static void Release(IntPtr ptr, bool weak)
		{
			if (ptr != IntPtr.Zero)
				INTL_Release(ptr);
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern void INTL_AddRef(IntPtr ptr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern void INTL_Release(IntPtr ptr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern void INTL_Finalize(IntPtr ptr, object o);

		public static string[] DebugTrackedObjects { get { return INTL_GetDebugTrackedObjects(); } }
		
		internal ScriptingObject() : base() { }
		internal ScriptingObject(IntPtr ptr) : base(ptr) { }

		/// <summary>
		/// The value is kept on the native side and looked up by Ptr on every get and set; no
		/// managed field holds it.
		/// </summary>
		public object UserData
		{
			get { return INTL_GetUserData(this.Ptr); }
			set { INTL_SetUserData(this.Ptr, value); }
		}

		public string DebugTag
		{
			get { return INTL_GetDebugTag(this.Ptr); }
			set { INTL_SetDebugTag(this.Ptr, value); }
		}

		public ScriptingObjectDebugTraceFlags DebugTraceFlags
		{
			get { return INTL_GetDebugTraceFlags(this.Ptr); }
			set { INTL_SetDebugTraceFlags(this.Ptr, value); }
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern object INTL_GetUserData(IntPtr ptr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern void INTL_SetUserData(IntPtr ptr, object value);

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern string[] INTL_GetDebugTrackedObjects();

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern string INTL_GetDebugTag(IntPtr ptr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern void INTL_SetDebugTag(IntPtr ptr, string value);

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern ScriptingObjectDebugTraceFlags INTL_GetDebugTraceFlags(IntPtr ptr);
		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern void INTL_SetDebugTraceFlags(IntPtr ptr, ScriptingObjectDebugTraceFlags value);

		/// <summary>
		/// Sealed so derived wrappers cannot replace it. Passing this along with the pointer gives
		/// the native finalize call the managed object as well as the handle.
		/// </summary>
		internal sealed override void Delete(IntPtr ptr)
		{
			INTL_Finalize(ptr, this);
		}
	}
}
