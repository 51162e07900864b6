/*
 * A blueprint holds its parts keyed by ItemPartEnum, each paired with an int, and derives weight,
 * encumbrance and a combined model from them. Subclasses set Type, which IsValid uses to accept or
 * reject each part key. They also add their own required parts and extra stats, and create the
 * matching instance type. CreateModel merges every part's default meshes into one single-LOD model
 * and caches it per tint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Newtonsoft.Json.Linq;

namespace BelroTo.Mod
{
	internal abstract class AbstractItemBlueprint
	{
		public Dictionary<ItemPartEnum, Tuple<AbstractItemPart, int>> Parts = new Dictionary<ItemPartEnum, Tuple<AbstractItemPart, int>>();

		public abstract ItemBlueprintType Type { get; }

		/// <summary>
		/// Returns an instance of this item, use this for forging instances, etc
		/// </summary>
		/// <returns>The new item instance.</returns>
		public abstract AbstractItemInstance CreateInstance();

		public float Weight { get; set; }
		public float Encumbrance { get; set;}
		public string MachineName { get; set; }

		public virtual AbstractItemPart GetPart(ItemPartEnum part)
		{
			if (!Parts.ContainsKey(part))
				return null;

			return Parts[part].Item1;
		}

		public virtual bool IsValid()
		{
			// True for an empty Parts, since All over no pairs is true; subclasses add their
			// required keys.
			return Parts.All(pair => Type.IsValidPart(pair.Key));
		}

		public virtual void CalculateItemStats()
		{
			// Plain sums over all parts, so an empty blueprint gets 0 for both.
			Weight = Parts.Sum(pair => pair.Value.Item1.Weight);
			Encumbrance = Parts.Sum(pair => pair.Value.Item1.Encumbrance);
		}

		#region custom json serialization
		public virtual void ParseJsonCustom(JToken token) { }

		public virtual void PutCustomNetmsg(Message message) { }

		public virtual void GetCustomNetmsg(Message message) { }

		#endregion

		/// <summary>
		/// Private and only added to in CreateModel, so a cached model stays for its tint even if
		/// Parts changes later.
		/// </summary>
		private Dictionary<Color, Model> _modelCache = new Dictionary<Color, Model>();

		public virtual Model CreateModel() { return CreateModel(Color.White); }
		public virtual Model CreateModel(Color tint)
		{
			Model result;
			if (_modelCache.TryGetValue(tint, out result))
				return result;

			result = new Model();
			result.AddLod(new Vector2(0, 100000));
			bool first = true;
			BoundingVolume bounds = new BoundingVolume();
			foreach (var pair in Parts.Values)
			{
				Model subModel = pair.Item1.GetDefaultModel();
				var meshesMaterials = subModel.GetMeshesAndMaterials();
				// The first part's bounding volume starts the union, and the other parts' volumes
				// are added to it.
				if (first)
					bounds = subModel.BoundingVolume;
				else
					bounds.Add(subModel.BoundingVolume);

				first = false;

				foreach (var mc in meshesMaterials)
					result.AddPart(0, mc.Item1, mc.Item2, tint.Value);
			}

			result.BoundingVolume = bounds;

			_modelCache.Add(tint, result);

			return result;
		}
	}
}
