/*
 * Reads the UI size and mouse position through internal calls. Each property access queries the
 * host fresh.
 */
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
	public static class UI
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern Vector2Int INTL_GetSize();

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern Vector2 INTL_GetMousePosition();

		public static Vector2Int Size => INTL_GetSize();

		public static Vector2 MousePosition => INTL_GetMousePosition();
	}
}
