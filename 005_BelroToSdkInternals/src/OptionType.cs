using System.Collections.Generic;
using BelroTo.Sdk.Internals.Native;
using BelroTo.Sdk.Internals.Tools;
using BelroTo.Sdk.Tools;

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
	}
}
