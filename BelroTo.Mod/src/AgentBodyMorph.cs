/*
 * Applies body-morph values to agent models and meshes; the values come from the constructor, the
 * Values property or one of the SetRandom methods. Meshes whose Guid is listed in
 * BodyMorphData.AdaptiveMeshes get a morphed mesh, and every other mesh is returned unchanged.
 * UpdateBodyMorph rewrites an existing mesh's vertices from the original asset plus stored
 * offsets, then ends the update with MeshUpdateFlags.Data.
 */
using System;
using System.Collections.Generic;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public class AgentBodyMorph : BodyMorph
    {
        public AgentBodyMorph(string values = null) : base(values)
        {
        }

        public AgentBodyMorph(byte[] morphData) : base(morphData)
        {

        }
        public void SetRandom()
        {
            _values = BodyMorphData.GetRandomDefaultValues();
        }

        public void SetRandom( float flex )
        {
            _values = BodyMorphData.GetRandomGenerationValues(flex);
        }

        public byte[] Values
        {
            get { return _values; }
            set { _values = value; }
        }

        /// <summary>
        /// When CreateBodyMorphModel returns null, the caller gets the input model back.
        /// </summary>
        public override Model GetBodyMorphModel(Model model)
        {
            //need to create a copy of the meshes otherwise modifying two models that use the same meshes modify both models the objects... obviously bad
            return CreateBodyMorphModel(model) ?? model;
        }

        protected override Mesh GetBodyMorphMesh(Mesh originalMesh)
        {
            // A morphed mesh is built only for meshes registered by Guid in AdaptiveMeshes.
            if ( BodyMorphData.AdaptiveMeshes.ContainsKey( originalMesh.Guid ) )
            {
                DebugMessage.List("returning CUSTOM " + originalMesh.Path);
                return CreateBodyMorphMesh( originalMesh.Guid );
            }
            else
            {
                DebugMessage.List("returning DEFAULT " + originalMesh.Path);
                return originalMesh;
            }
        }

        public void UpdateBodyMorph(Guid meshGuid, Mesh mesh)
        {
            if (BodyMorphData.AdaptiveMeshes.ContainsKey(meshGuid))
            {
                var originalMesh = Assets.Get<Mesh>(meshGuid);
                var identifyer = BodyMorphData.AdaptiveMeshes[meshGuid];
                // Each entry maps vertex i to an index into _existingMorph, and -1 leaves that
                // vertex untouched.
                for (int i = 0; i < identifyer.Length; ++i)
                {
                    var extern_id = identifyer[i];
                    if ( extern_id != -1 )
                    {
                        var vertex = mesh.Vertices[i];
                        var morph = _existingMorph[extern_id];
                        var originalVertex = originalMesh.Vertices[i];
                        // The offset is added to the original asset's position rather than the
                        // mesh's current one, so calling this repeatedly does not stack morphs.
                        vertex.Position = originalVertex.Position + morph;
                        mesh.Vertices[i] = vertex;
                    }
                }

                mesh.EndUpdate(MeshUpdateFlags.Data);
            }
        }
    }
}
