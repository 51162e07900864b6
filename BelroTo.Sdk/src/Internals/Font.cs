using System;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Font asset: writes text into a mesh drawn with the font's material.
	/// </summary>
	public class Font : Asset
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Material INTL_GetMaterial(IntPtr ptr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern float INTL_MeasureText(IntPtr ptr, string text, ref Vector2 size);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_DrawText(IntPtr ptr, IntPtr meshPtr, string text, ref Vector2 size, uint color, ref Vector2 lowerLeft, ref Vector2 upperRight, float depth, TextHorizontalAlignment horizontalAlignment, TextVerticalAlignment verticalAlignment, TextSizing sizing, FontCharacterDrawInfo[] drawInfos, int drawInfoCount);

		public Font()
		{
		}

		internal Font(IntPtr ptr)
			: base(ptr)
		{
		}

		internal override IntPtr Create()
		{
			throw new NotSupportedException();
		}

		public Material Material
		{
			get { return INTL_GetMaterial(Ptr); }
		}

		/// <summary>
		/// Width of the text at the given character size.
		/// </summary>
		public float MeasureText(string text, Vector2 size)
		{
			return INTL_MeasureText(Ptr, text, ref size);
		}

		/// <summary>
		/// Fills the mesh with the text laid out between lowerLeft and upperRight. When drawInfos
		/// is given, the engine writes the position of the character at each entry's Index
		/// (a UTF-8 offset) into it.
		/// </summary>
		public void DrawText(Mesh mesh, string text, Vector2 size, uint color, Vector2 lowerLeft, Vector2 upperRight, float depth, TextHorizontalAlignment horizontalAlignment, TextVerticalAlignment verticalAlignment, TextSizing sizing = TextSizing.ScaleSingle, FontCharacterDrawInfo[] drawInfos = null)
		{
			INTL_DrawText(Ptr, mesh.GetPtrOrThrow(), text, ref size, color, ref lowerLeft, ref upperRight, depth, horizontalAlignment, verticalAlignment, sizing, drawInfos, drawInfos == null ? 0 : drawInfos.Length);
		}
	}
}
