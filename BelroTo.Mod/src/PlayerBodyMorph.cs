/*
 * Builds body-morphed copies of models and meshes from the constructor's morph data, at most once
 * per original, caching each result; Destroy disposes them all and nulls both caches.
 */
using System;
using System.Collections.Generic;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
	public class PlayerBodyMorph : BodyMorph
	{
		Dictionary<Mesh, Mesh> _meshCache;
		Dictionary<Model, Model> _modelCache;

		public PlayerBodyMorph(byte[] morphData) : base(morphData)
		{
			_modelCache = new Dictionary<Model, Model>();
			_meshCache = new Dictionary<Mesh, Mesh>();

			DebugMessage.List("creating player data",Convert.ToBase64String(morphData));

		}

		public void Destroy()
		{
			foreach (var it in _meshCache)
                it.Value?.Dispose();
                
			_meshCache = null;

			foreach (var it in _modelCache)
				it.Value?.Dispose();

			_modelCache = null;
		}

		public override Model GetBodyMorphModel(Model originalModel)
		{
			if (!_modelCache.ContainsKey(originalModel))
			{
				_modelCache[originalModel] = CreateBodyMorphModel(originalModel);
			}
			// A null from CreateBodyMorphModel is cached too, so that model falls back to the
			// original without being rebuilt.
			return _modelCache[originalModel] ?? originalModel;
		}

		protected override Mesh GetBodyMorphMesh(Mesh originalMesh)
		{
			if (!_meshCache.ContainsKey(originalMesh))
			{
				// Meshes without an AdaptiveMeshes entry for their Guid cache null, and callers
				// get null rather than the original.
				if (BodyMorphData.AdaptiveMeshes.ContainsKey(originalMesh.Guid))
					_meshCache[originalMesh] = CreateBodyMorphMesh(originalMesh.Guid);
				else
					_meshCache[originalMesh] = null;
			}
			return _meshCache[originalMesh];
		}
	}
}
