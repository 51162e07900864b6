/*
 * Turns a byte array of morph settings into per-vertex position offsets for a base body, then
 * applies those offsets to copies of meshes and models that map onto that base. Both constructors
 * fill _values and call CreateMorph, which sums weighted offsets into _existingMorph.
 * CreateBodyMorphMesh reads that array, and CreateBodyMorphModel calls the subclass's
 * GetBodyMorphMesh for each part. On a dedicated server no offsets are built.
 */
using BelroTo.Sdk.Internals;
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace BelroTo.Mod
{
    public abstract class BodyMorph
    {
        /// <summary>
        /// Morph settings, one byte per slot; each collection's MorphValuesIndex selects its slot.
        /// </summary>
        protected byte[] _values;
        protected Vector3[] _existingMorph;

        public BodyMorph(byte[] morphData)
        {
            _values = BodyMorphData.GetDefaultValues();
            // Input longer than the defaults replaces them outright, and the caller's array is
            // used as is. Shorter input overwrites only the leading bytes: with 10 defaults and 4
            // input bytes, the last 6 keep their defaults.
            if (_values.Length < morphData.Length)
            {
                _values = morphData;
            }
            else
            {
                morphData.CopyTo(_values, 0);
            }
            CreateMorph();
        }

        public BodyMorph(string morphData = null)
        {
            // Null means the defaults; otherwise the values are decoded from a Base64 string.
            if(morphData == null)
            {
                _values = BodyMorphData.GetDefaultValues();
            }
            else
            {
                _values = BodyMorphData.LoadBase64Values(morphData);
            }
            CreateMorph();
        }


        public void CreateMorph()
        {
            if (Game.IsDedicatedServer)
            {
                return;
            }
            Stopwatch sw = new Stopwatch();
            sw.Start();

            _existingMorph = new Vector3[BodyMorphData.BaseMorphVertexCount];
            foreach (var c in BodyMorphData.MeshMorphDataCollections)
            {
                DebugMessage.List(BodyMorphData.MeshMorphDataCollections.IndexOf(c));
                DataCollection data;
                float morphWeight;
                if (c.Type == 0)
                {
                    data = c.DataCollection[0];
                    // A byte divided by 256 gives a weight from 0 up to 255/256, so 128 becomes
                    // 0.5.
                    morphWeight = _values[c.MorphValuesIndex] / 256.0f;
                }
                else if (c.Type == 1 || c.Type == 3)
                {
                    // One byte picks a variant, wrapped by the variant count, so value 7 with 3
                    // variants selects index 1. The following byte holds the weight.
                    int dataCollectionIndex = _values[c.MorphValuesIndex] % c.DataCollection.Length;
                    data = c.DataCollection[dataCollectionIndex];
                    morphWeight = Math.Abs((_values[c.MorphValuesIndex + 1] / 256.0f));
                }
                else
                {
                    if (c.Type == 2)
                    {
                        throw new Exception("type " + c.Type + " should not happen!");
                    }
                    else
                    {
                        throw new NotImplementedException("type " + c.Type);
                    }
                }
                foreach (KeyValuePair<int, Vector3> pair in data.Data)
                {
                    // Offsets add up, so several collections can move the same vertex.
                    _existingMorph[pair.Key] = _existingMorph[pair.Key] + (pair.Value * morphWeight);
                }
            }
            sw.Stop();
        }

        protected Mesh CreateBodyMorphMesh(Guid meshGuid)
        {
            DebugMessage.List("adapt",meshGuid, Helper.Asset<Mesh>(meshGuid).Path);
            if (BodyMorphData.AdaptiveMeshes.ContainsKey(meshGuid))
            {
                DebugMessage.List("adapt2",meshGuid, Helper.Asset<Mesh>(meshGuid).Path);
                DebugMessage.Add(System.Environment.StackTrace);
                Mesh morphMesh = Assets.GetCopy<Mesh>(Assets.Get<Mesh>(meshGuid));
               
                // Morph mesh to alternative morph here
                int[] adaptData = BodyMorphData.AdaptiveMeshes[meshGuid];
                for (int i = 0; i < adaptData.Length; i++)
                {
                    // Entry i maps vertex i of this mesh to a base vertex, and -1 leaves the
                    // vertex in place.
                    int adaptValue = adaptData[i];
                    if (adaptValue != -1)
                    {
                        Vector3 extraMorph = _existingMorph[adaptValue];
                        MeshVertex vertex = morphMesh.Vertices[i];
                        vertex.Position += extraMorph;
                        morphMesh.Vertices[i] = vertex;
                    }
                }

                DebugMessage.List("adapt2 DONE",meshGuid, Helper.Asset<Mesh>(meshGuid).Path);
                morphMesh.EndUpdate(MeshUpdateFlags.Vertices);
                return morphMesh;
            }
            else
            {
                // No additional morph
                return null;
            }
        }

        protected Model CreateBodyMorphModel(Model model)
        {
            // The model is copied only when the first part gets a new mesh. The result is null
            // when no part changes, and the passed model is never modified.
            Model newModel = null;
            for (int i = 0; i < model.GetPartCount(0); i++)
            {
                Mesh newMesh = GetBodyMorphMesh(model.GetMesh(0, i));
                if (newMesh != null)
                {
                    if (newModel == null)
                    {
                        newModel = Assets.GetCopy<Model>(model);
                    }
                    newModel.SetMesh(0, i, newMesh);

                }
                DebugMessage.Add((("GetBodyMorphModel" + model.GetMesh(0, i).Path + " => " + newMesh + ", ref " + newMesh?.IsReference)));
            }
            return newModel;
        }

        public abstract Model GetBodyMorphModel(Model originalModel);
        protected abstract Mesh GetBodyMorphMesh(Mesh originalMesh);
    }
}
