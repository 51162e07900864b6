
/*
 * Describes a list option as an array of item descriptors. default(ListOptionDesc) leaves Items
 * null, so check it before iterating.
 */
namespace BelroTo.Sdk.Internals
{
	public struct ListOptionDesc
	{
		public ListOptionItemDesc[] Items;
	}
}
