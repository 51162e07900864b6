/*
 * Font is a value pairing a font type, size and style, and hands measuring and layout to the
 * internal font that Type.GetInternalFont returns for that size and style. GetDrawInfo draws the
 * text into a throwaway mesh only to fill per-character draw info, which GetDrawWidth then sums.
 * Resized and Restyled return changed copies.
 */
using System;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Logging;

namespace BelroTo.Sdk.Gui
{
	public struct Font
	{
		public Font(FontType type, float size) : this(type, size, FontStyle.Regular) { }

		public Font(FontType type, float size, FontStyle style)
		{
			Type = type;
			Size = size;
			Style = style;
		}
		
		public FontType Type { get; set; }
		
		public float Size { get; set; }
		
		public FontStyle Style { get; set; }
		
		public Internals.Font GetInternal() => Type.GetInternalFont(Size, Style);

		public float MeasureText(string text) => GetInternal().MeasureText(text, new Vector2(Size));

		public FontCharacterDrawInfo[] GetDrawInfo(string text, Rect bounds, Alignment alignment, TextSizing sizing)
		{
			if (text == null) text = string.Empty;

			var topLeft = new Vector2(bounds.X, bounds.Y);
			var bottomRight = new Vector2(bounds.X2, bounds.Y2);
			
			var mesh = new Mesh();
			
			// One entry per character plus one past the end, so "ab" gets entries with Index 0, 1
			// and 2.
			var builder = new FontCharacterDrawInfo[text.Length + 1];
			for (var i = 0; i < text.Length + 1; i ++) builder[i].Index = i;
			builder.ConvertIndexToUtf8(text);
			
			// The mesh and black colour only serve DrawText's signature; the caller gets the
			// filled builder.
			GetInternal().DrawText(mesh, text, new Vector2(Size), Color.Black.Value, topLeft, bottomRight, 0f, alignment.GetHorizontalTextAlignment(), alignment.GetVerticalTextAlignment(), sizing, builder);
			
			builder.ConvertIndexToString(text);
			return builder;
		}
		
		public float GetDrawWidth(string text, Rect bounds, Alignment alignment, TextSizing sizing) {
			var info = GetDrawInfo(text, bounds, alignment, sizing);
			var result = 0f;
			// The width includes the extra end entry.
			for (var i = 0; i < info.Length; i++) result += info[i].OutWidth;
			return result;
		} 

		public Font Resized(float size) => new Font(Type, size, Style);
		public Font Resized(float size, FontStyle style) => new Font(Type, size, style);

		public Font Restyled(FontStyle style) => new Font(Type, Size, style);
		public Font Restyled(FontStyle style, float size) => new Font(Type, size, style);
		
		private static EpicLogger _logger = new EpicLogger(typeof(Font));

		/// <summary>
		/// Type is compared by reference; Size uses exact float equality.
		/// </summary>
		public static bool operator ==(Font a, Font b) => (object) a.Type == (object) b.Type && a.Size == b.Size && a.Style == b.Style;
		public static bool operator !=(Font a, Font b) => !(a == b);
		public override bool Equals(object obj) => base.Equals(obj) && this == (Font) obj;
		public override int GetHashCode() => base.GetHashCode();
	}
}
