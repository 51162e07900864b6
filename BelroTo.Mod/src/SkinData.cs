/*
 * Maps mesh vertices onto one shared skeleton. Each instance reads per-vertex bone indices and
 * weights from its mesh. The bone transforms, parents and child lists are static and are loaded
 * from a fixed creature asset by the first constructor call. The query methods start from a
 * vertex's highest-weighted bone and derive a point or transforms from it.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public class SkinData
    {
        private Mesh _mesh;
        private MeshSkin[] _meshSkin;
        private VertexSkin[] _vertexSkin;

        /// <summary>
        /// These arrays are shared by every instance and are filled only while _bonePositions is
        /// still null, so every mesh's bone indices must fit this one skeleton.
        /// </summary>
        private static Transform[] _bonePositions;
        private static int[][] _childBones;
        private static int[] _parentBone;

        public SkinData(Mesh mesh)
        {
            _mesh = mesh;
            _meshSkin = new MeshSkin[mesh.VertexCount];
            _vertexSkin = new VertexSkin[mesh.VertexCount];

            if (_bonePositions == null)
            {
                var creature = Assets.Get<Creature>("/mod/characters/newmale/guy_rigged/guy3_skeleton");

                _bonePositions = new Transform[creature.Skeleton.BoneCount];
                _parentBone = new int[creature.Skeleton.BoneCount];

                // This turns the parent array into child lists, where a parent of -1 marks a root.
                // For example, parents {-1,0,0} give children {[1,2],[],[]}.
                var childLists = Enumerable.Range(0, creature.Skeleton.BoneCount).Select(x => new List<int>()).ToArray();
                for (int x = 0; x < _bonePositions.Length; x++)
                {
                    _bonePositions[x] = creature.Skeleton.GetBoneTransform(x);
                    _parentBone[x] = creature.Skeleton.GetBoneParent(x);
                    if (_parentBone[x] != -1)
                        childLists[_parentBone[x]].Add(x);
                }
                _childBones = childLists.Select(x => x.ToArray()).ToArray();
            }

            mesh.GetSkin(0, mesh.VertexCount, _meshSkin, 0);

            for (int vertexIndex = 0; vertexIndex < _meshSkin.Length; vertexIndex++)
                _vertexSkin[vertexIndex] = new VertexSkin(_meshSkin[vertexIndex]);
        }

        public Vector3 ClosestBonePosition(int vertexIndex)
        {
            var position = _mesh.Vertices[vertexIndex].Position;
            var boneIndex = StrongestBoneIndex(vertexIndex);
            // The candidate segments run from the strongest bone to each of its children and to
            // its parent, if it has one.
            var bones = _childBones[boneIndex].ToList();
            if (_parentBone[boneIndex] != -1)
                bones.Add(_parentBone[boneIndex]);

            // W holds the best distance so far and starts at 999999, so the first smaller distance
            // replaces it. If the bone has neither children nor a parent, the loop never runs and
            // the zero vector is returned.
            var result = new Vector4(0f, 0f, 0f, 999999);
            var origin = _bonePositions[boneIndex].Translation;
            foreach (var bone in bones)
            {
                var distance = GeomHelper.DistanceLinePoint(origin, _bonePositions[bone].Translation, position);
                if (distance < result.W)
                    result = new Vector4(GeomHelper.ClosestIntersectionLinePoint(origin, _bonePositions[bone].Translation, position), distance);
            }
            return result.XYZ;
        }

        public Vector3 PerpendicularBonePosition(int vertexIndex, Vector3 normal)
        {
            var position = _mesh.Vertices[vertexIndex].Position;

            var boneIndex = StrongestBoneIndex(vertexIndex);
            // The line runs from the bone's translation to a point 10 units along its Forward
            // direction.
            return GeomHelper.ClosestIntersectionLinePoint(_bonePositions[boneIndex].Translation, _bonePositions[boneIndex].Translation + _bonePositions[boneIndex].Forward * 10, position);
        }

        public int StrongestBoneIndex(int index)
        {
            // Weight and Bone are parallel arrays, so the index of the largest weight selects the
            // matching bone.
            return _vertexSkin[index].Bone[_vertexSkin[index].Weight.MaxIndex()];
        }

        public Transform StrongestBonePosition(int index)
        {
            return _bonePositions[StrongestBoneIndex(index)];
        }

        public Vector3 AveragedBonePosition(int index)
        {
            return TransformHelper.MergeTransform(_vertexSkin[index].Bone.Select(x => _bonePositions[x]).ToArray(), _vertexSkin[index].Weight).Translation;
        }

        public Transform[] BonePositions(int index)
        {
            return _vertexSkin[index].Bone.Select(x => _bonePositions[x]).ToArray();
        }
    }
}
