/*
 * View filter bits for UI, scene, shadows, reflections and four shadow splits, occupying bits 0 to
 * 7. All sets every bit.
 */
using System;

namespace BelroTo.Sdk.Internals
{
	[Flags]
	public enum ViewFilterFlags : uint
	{
		None              = 0u,
		UI                = 1u << 0,
		Scene             = 1u << 1,
		Shadows           = 1u << 2,
		Reflections       = 1u << 3,
		ShadowSplit1      = 1u << 4,
		ShadowSplit2      = 1u << 5,
		ShadowSplit3      = 1u << 6,
		ShadowSplit4      = 1u << 7,
		/// <summary>
		/// unchecked is required because converting -1 to uint is out of range in a constant
		/// expression. The result is 0xFFFFFFFF.
		/// </summary>
		All               = unchecked((uint)-1),

		// Other spellings callers use
		ShowAll = All,
	}
}
