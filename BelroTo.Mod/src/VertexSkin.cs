/*
 * Unpacks a mesh skin entry into parallel bone and weight arrays, keeping only influences whose
 * weight is positive.
 */
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public struct VertexSkin
    {
        public byte[] Bone;
        public float[] Weight;

        public VertexSkin(MeshSkin meshSkin)
        {
            Weight = new float[] { meshSkin.Weight0, meshSkin.Weight1, meshSkin.Weight2, meshSkin.Weight3, };
            Bone = new byte[] { meshSkin.Bone0, meshSkin.Bone1, meshSkin.Bone2, meshSkin.Bone3, };
            if (Weight.Any(x => x <= 0f))
            {
                var newWeight = Weight.ToList();
                var newBone = Bone.ToList();

                var i = Weight.Length;
                // The loop walks backwards so that RemoveAt never shifts an index still to be
                // visited. For example, weights {0.6,0,0.4,0} keep only the first and third bones,
                // with weights {0.6,0.4}.
                while (i-- > 0)
                {
                    if (Weight[i] <= 0f)
                    {
                        newWeight.RemoveAt(i);
                        newBone.RemoveAt(i);
                    }
                }
                Weight = newWeight.ToArray();
                Bone = newBone.ToArray();
            }
        }
    }
}
