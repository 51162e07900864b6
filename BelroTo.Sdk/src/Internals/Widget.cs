/*
 * Wraps a UI widget behind a handle and bridges it in both directions. Properties and methods
 * forward to internal calls on Ptr. The private On* methods are entry points that raise the
 * managed events. Each input and focus callback starts a bool at false, lets subscribers set it
 * through a ref argument, and returns the final value. The frame callback only forwards the time.
 * Parts are added as mesh, material and tint together, and are later addressed by integer index.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
	public class Widget : ScriptingObject
	{
		#region Events

		public event WidgetEventHandler MouseEnter;
		public event WidgetEventHandler MouseLeave;

		public event WidgetMouseWheelEventHandler MouseWheel;

		public event WidgetKeyEventHandler KeyDown;
		public event WidgetKeyEventHandler KeyUp;
		public event WidgetKeyCharEventHandler KeyChar;

		public event WidgetEventHandler FocusGain;
		public event WidgetEventHandler FocusLose;

		public event FrameEventHandler Frame;

		#endregion

		[SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "This method is used as an internal callback.")]
		private bool OnMouseEnter()
		{
			// All subscribers of a multicast event receive a reference to this same variable. A
			// handler sees what earlier handlers wrote, and the last write is returned. With no
			// subscribers, false is returned.
			var alt = false;

			MouseEnter?.Invoke(this, ref alt);

			return alt;
		}

		[SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "This method is used as an internal callback.")]
		private bool OnMouseLeave()
		{
			var alt = false;

			MouseLeave?.Invoke(this, ref alt);

			return alt;
		}

		/// <summary>
		/// Same ref pattern as OnMouseEnter, with the wheel amount also passed to each handler.
		/// </summary>
		private bool OnMouseWheel(int amount)
		{
			var alt = false;

			MouseWheel?.Invoke(this, amount, ref alt);

			return alt;
		}

		/// <summary>
		/// The key is passed through unchanged, and the returned flag is whatever the last handler
		/// left in alt.
		/// </summary>
		private bool OnKeyDown(KeyCode key)
		{
			var alt = false;

			KeyDown?.Invoke(this, key, ref alt);

			return alt;
		}

		private bool OnKeyUp(KeyCode key)
		{
			var alt = false;

			KeyUp?.Invoke(this, key, ref alt);

			return alt;
		}

		/// <summary>
		/// Same ref pattern, carrying the typed character instead of a key code.
		/// </summary>
		private bool OnKeyChar(char value)
		{
			var alt = false;

			KeyChar?.Invoke(this, value, ref alt);

			return alt;
		}

		[SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "This method is used as an internal callback.")]
		private bool OnFocusGain()
		{
			var alt = false;

			FocusGain?.Invoke(this, ref alt);

			return alt;
		}

		[SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "This method is used as an internal callback.")]
		private bool OnFocusLose()
		{
			var alt = false;

			FocusLose?.Invoke(this, ref alt);

			return alt;
		}

		/// <summary>
		/// Unlike the other callbacks, this returns nothing, and handlers get only the time.
		/// </summary>
		private void OnFrame(float time)
		{
			Frame?.Invoke(time);
		}

		public Widget()
		{
		}

		internal Widget(IntPtr ptr) : base(ptr)
		{
		}

		#region Source Member Functions

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern IntPtr INTL_Create([SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "This parameter is used when creating the object instance in C#")] object o);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_ObtainFocus(IntPtr ptr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_LoseFocus(IntPtr ptr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern uint INTL_GetBackgroundTint(IntPtr ptr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetBackgroundTint(IntPtr ptr, uint tint);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetBackgroundMaterial(IntPtr ptr, IntPtr materialPtr, ref Vector2 lowerLeftUv, ref Vector2 upperRightUv);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Vector2 INTL_GetScreenPosition(IntPtr ptr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Vector2 INTL_GetPosition(IntPtr ptr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetPosition(IntPtr ptr, ref Vector2 position);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Vector2 INTL_GetSize(IntPtr ptr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetSize(IntPtr ptr, ref Vector2 size);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern byte INTL_GetZOrder(IntPtr ptr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetZOrder(IntPtr ptr, byte value);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern int INTL_GetPartCount(IntPtr ptr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_AddPart(IntPtr ptr, IntPtr meshPtr, IntPtr materialPtr, uint tint);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_RemovePart(IntPtr ptr, int index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_ClearParts(IntPtr ptr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetPartRotation(IntPtr ptr, int index, WidgetPartRotationMode mode, float value);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetPartTranslation(IntPtr ptr, int index, WidgetPartTranslationMode mode, ref Vector3 value);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetPartScale(IntPtr ptr, int index, WidgetPartScaleMode mode, ref Vector2 value);

		#endregion

		#region Source Overrides

		/// <summary>
		/// Passes this managed instance to the internal call, which returns the new widget's
		/// handle.
		/// </summary>
		internal override IntPtr Create()
		{
			return INTL_Create(this);
		}

		#endregion

		public void ObtainFocus()
		{
			INTL_ObtainFocus(Ptr);
		}

		public void LoseFocus()
		{
			INTL_LoseFocus(Ptr);
		}

		public void SetBackgroundMaterial(Material material)
		{
			// The default UVs run from (0,1) at the lower-left corner to (1,0) at the upper-right.
			// They span the full 0–1 range on both axes, with V decreasing upward.
			SetBackgroundMaterial(material, new Vector2(0.0f, 1.0f), new Vector2(1.0f, 0.0f));
		}

		public void SetBackgroundMaterial(Material material, Vector2 lowerLeftUv, Vector2 upperRightUv)
		{
			INTL_SetBackgroundMaterial(Ptr, material.GetPtrOrNull(), ref lowerLeftUv, ref upperRightUv);
		}

		/// <summary>
		/// The mesh and material handles are taken with GetPtrOrThrow. The default tint has all 32
		/// bits set.
		/// </summary>
		public void AddPart(Mesh mesh, Material material, uint tint = 0xFFFFFFFF)
		{
			INTL_AddPart(Ptr, mesh.GetPtrOrThrow(), material.GetPtrOrThrow(), tint);
		}

		/// <summary>
		/// The index is forwarded without a range check on this side, and PartCount is not
		/// consulted.
		/// </summary>
		public void RemovePart(int index)
		{
			INTL_RemovePart(Ptr, index);
		}

		public void ClearParts()
		{
			INTL_ClearParts(Ptr);
		}

		/// <summary>
		/// When value is omitted, 0.0f is sent with the chosen mode.
		/// </summary>
		public void SetPartRotation(int index, WidgetPartRotationMode mode, float value = 0.0f)
		{
			INTL_SetPartRotation(Ptr, index, mode, value);
		}

		/// <summary>
		/// When value is omitted, the zero vector is sent.
		/// </summary>
		public void SetPartTranslation(int index, WidgetPartTranslationMode mode, Vector3 value = default(Vector3))
		{
			INTL_SetPartTranslation(Ptr, index, mode, ref value);
		}

		public void SetPartScale(int index, WidgetPartScaleMode mode, Vector2 value = default(Vector2))
		{
			INTL_SetPartScale(Ptr, index, mode, ref value);
		}

		public Vector2 ScreenPosition => INTL_GetScreenPosition(Ptr);

		public Vector2 Position
		{
			get => INTL_GetPosition(Ptr);
			set => INTL_SetPosition(Ptr, ref value);
		}

		public Vector2 Size
		{
			get => INTL_GetSize(Ptr);
			set => INTL_SetSize(Ptr, ref value);
		}

		/// <summary>
		/// Stored as a byte, so values range from 0 to 255.
		/// </summary>
		public byte ZOrder
		{
			get => INTL_GetZOrder(Ptr);
			set => INTL_SetZOrder(Ptr, value);
		}

		public uint BackgroundTint
		{
			get => INTL_GetBackgroundTint(Ptr);
			set => INTL_SetBackgroundTint(Ptr, value);
		}

		/// <summary>
		/// Read live on each access, so the value reflects parts added or removed since the last
		/// read.
		/// </summary>
		public int PartCount => INTL_GetPartCount(Ptr);
	}
}
