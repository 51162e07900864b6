
/*
 * Skin data with four float weights and four byte bone fields. Being bytes, the bone fields hold
 * values from 0 to 255.
 */
namespace BelroTo.Sdk.Internals
{
	public struct MeshSkin
	{
		public float Weight0;
		public float Weight1;
		public float Weight2;
		public float Weight3;
		public byte Bone0;
		public byte Bone1;
		public byte Bone2;
		public byte Bone3;
	}
}
