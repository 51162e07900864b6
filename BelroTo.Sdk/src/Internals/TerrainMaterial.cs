
/*
 * Four bytes in all: two index bytes, a strength byte and a private padding byte.
 */
namespace BelroTo.Sdk.Internals
{
	public struct TerrainMaterial
	{
		public byte Index0;
		public byte Index1;
		public byte Strength;

		private byte Padding;
	}
}
