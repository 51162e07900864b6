using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Keyboard and mouse state of the current frame; each read asks the native side.
	/// </summary>
	public static class Input
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern bool INTL_KeyDown(KeyCode key);

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern bool INTL_KeyClicked(KeyCode key);

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern bool INTL_KeyRaised(KeyCode key);

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern Vector3Int INTL_GetMouseDelta();

		/// <summary>
		/// True while the key is held.
		/// </summary>
		public static bool KeyDown(KeyCode key) => INTL_KeyDown(key);

		/// <summary>
		/// True in the frame the key went down.
		/// </summary>
		public static bool KeyClicked(KeyCode key) => INTL_KeyClicked(key);

		/// <summary>
		/// True in the frame the key was released.
		/// </summary>
		public static bool KeyRaised(KeyCode key) => INTL_KeyRaised(key);

		/// <summary>
		/// Mouse movement since the last frame in X and Y, wheel steps in Z.
		/// </summary>
		public static Vector3Int MouseDelta => INTL_GetMouseDelta();
	}
}
