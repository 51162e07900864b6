/*
 * Common option header: a type tag, a name, a description, an enabled flag and a dependency flag.
 */
using System;

namespace BelroTo.Sdk.Internals
{
	public struct OptionDesc
	{
		public OptionType Type;
		public string Name;
		public string Description;
		public bool Enabled;
		public bool HasDependencies;
	}
}
