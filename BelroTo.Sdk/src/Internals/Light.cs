using System;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Light source that entities place through their light instances.
	/// </summary>
	public class Light : ScriptingObject
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern IntPtr INTL_Create(object o);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern LightType INTL_GetType(IntPtr ptr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetType(IntPtr ptr, LightType value);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Vector2 INTL_GetFalloff(IntPtr ptr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetFalloff(IntPtr ptr, ref Vector2 value);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetShadows(IntPtr ptr, Vector2[] cascades, int count);

		public Light()
		{
		}

		internal Light(IntPtr ptr)
			: base(ptr)
		{
		}

		internal override IntPtr Create()
		{
			return INTL_Create(this);
		}

		public LightType Type
		{
			get { return INTL_GetType(Ptr); }
			set { INTL_SetType(Ptr, value); }
		}

		/// <summary>
		/// Distances where the light starts to fade (X) and where it is gone (Y).
		/// </summary>
		public Vector2 Falloff
		{
			get { return INTL_GetFalloff(Ptr); }
			set { INTL_SetFalloff(Ptr, ref value); }
		}

		/// <summary>
		/// One entry per shadow cascade; an empty or null array turns shadows off.
		/// </summary>
		public void SetShadows(Vector2[] cascades)
		{
			INTL_SetShadows(Ptr, cascades, cascades == null ? 0 : cascades.Length);
		}
	}
}
