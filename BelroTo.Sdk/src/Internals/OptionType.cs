using System.Collections.Generic;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Bool has no detail struct here, unlike List, Int and Float.
	/// </summary>
	public enum OptionType : int
	{
		List = 0,
		Bool = 1,
		Int = 2,
		Float = 3,

		// Other spellings callers use
		Integer = Int,
	}
}
