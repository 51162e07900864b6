
/*
 * One entry of a list option: a name, a description and an enabled flag.
 */
namespace BelroTo.Sdk.Internals
{
	public struct ListOptionItemDesc
	{
		public string Name;
		public string Description;
		public bool Enabled;
	}
}
