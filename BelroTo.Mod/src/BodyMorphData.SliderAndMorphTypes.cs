/*
 * Body morph sliders map a customisation control to one or more morph meshes found under the morph
 * data asset folder. Each slider finds its values inside one flat byte array laid out by the order
 * of BodyMorphData.CustomisationSliders. GetLimit narrows a slider's allowed range from the
 * current values of other sliders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Newtonsoft.Json;
using System.Security.Cryptography;

namespace BelroTo.Mod
{
	public class BodyMorphSlider
	{
		public enum BodyMorphSliderCategory
		{
			Head,
			Mouth,
			Nose,
			Body,
		}

		public enum BodyMorphSliderType : byte
		{
			Single,
			Dual,
			Triangle,
			Multi,
			Color
		}

		public string Name;
		public string Category;
		public BodyMorphSliderType Type;

		public string[] AffectedMorphName;

		public Guid[] AffectedMorph;

		public string[] ModelPath;

		public Dictionary<string, Tuple<Vector2, Vector2>> Limitations;

		[JsonIgnore]
		public IEnumerable<Tuple<string, Guid>> Sliders
		{
			// Pairs names and Guids by index, which the constructor fills in the same order.
			get { return AffectedMorph.Select((t, i) => new Tuple<string, Guid>(AffectedMorphName[i], t)); }
		}

		public BodyMorphSlider()
		{

		}

		public BodyMorphSlider(string name, string category, Dictionary<string, string> data, Dictionary<string, Tuple<Vector2, Vector2>> limitations = null)
		{
			Name = name;
			Category = category;

			// The entry count picks the type: 1 gives Single, 2 Dual, 3 Triangle, and anything
			// else, including 0, gives Multi. Color is never chosen here.
			switch (data.Count)
			{
				case 1:
					Type = BodyMorphSliderType.Single;
					break;

				case 2:
					Type = BodyMorphSliderType.Dual;
					break;

				case 3:
					Type = BodyMorphSliderType.Triangle;
					break;

				default:
					Type = BodyMorphSliderType.Multi;
					break;
			}

			Limitations = limitations;

			AffectedMorphName = new string[data.Count];
			AffectedMorph = new Guid[data.Count];

			for (int i = 0; i < data.ToList().Count; i++)
			{
				var valuePair = data.ToList()[i];
				AffectedMorphName[i] = valuePair.Key;
				// Takes the first mesh whose path text between its first and second dot equals the
				// entry's value.
				var meshGuid = LinqHelper.FirstOrDefault(Assets.GetMany<Mesh>("/mod/characters/newmale/guy_rigged/morphdata/").Where(x => x.Path.Contains('.')), x => (x.Path.Split('.')[1] == valuePair.Value), new Mesh()).Guid;
				if (meshGuid.Equals(Guid.Empty))
				{
					throw new Exception("Mesh not found: " + valuePair.Value );
				}
				AffectedMorph[i] = meshGuid;
			}


		}
		public int GetValueIndex(int childValue = 0)
		{
			// TakeWhile stops at this slider by reference; if the slider isn't in the list, every
			// slider counts as earlier.
			var earlierSliders = BodyMorphData.CustomisationSliders.TakeWhile(x => x != this).ToList();
			// Single and Color take one byte, Dual and Multi take two, and Triangle takes three.
			// Example: earlier Single, Dual and Triangle sliders give 3 + 1 + 2 = 6, plus
			// childValue.
			return earlierSliders.Count + earlierSliders.Count(x => x.Type == BodyMorphSliderType.Multi || x.Type == BodyMorphSliderType.Dual) + (earlierSliders.Count(x => x.Type == BodyMorphSliderType.Triangle) * 2) +childValue;
		}

		public Vector2 GetLimit(byte[] values)
		{
			var limit = new Vector2(0, 1);

			if (Limitations == null)
				return limit;

			foreach (var item in Limitations)
			{
				// Keys read SliderName:child, and First throws if no slider has that name.
				var keyParts = item.Key.Split(':');

				var slider = BodyMorphData.CustomisationSliders.First(x => x.Name == keyParts[0]);

				int childVal = 0;

				float v;





				switch (slider.Type)
				{
					case BodyMorphSliderType.Single:
						throw new NotImplementedException();
					case BodyMorphSliderType.Dual:
						throw new NotImplementedException();
					case BodyMorphSliderType.Triangle:
						childVal = (int)double.Parse(keyParts[1]);
						// The byte becomes v in the range 0..1; for example, 255 gives 1.
						v = values[slider.GetValueIndex(childVal)] / 255f;
						break;
					case BodyMorphSliderType.Multi:
						throw new NotImplementedException();
					case BodyMorphSliderType.Color:
						throw new NotImplementedException();
					default:
						throw new NotImplementedException();
				}

				var p = Mathf.Saturate(MathHelper.CalcLinearPercentage(0, 1, v, item.Value.Item1.X, item.Value.Item1.Y));

				// With p clamped to 0..1, p of 0 gives (0, 1), which narrows nothing. With Item2
				// of (0.2, 0.7) and p of 0.5, the result is (0.1, 0.85).
				var newVal = new Vector2(item.Value.Item2.X * p, 1f - (1f - item.Value.Item2.Y) * p);

				// The lower bound only rises and the upper bound only falls, so the tightest
				// limitation wins on each side.
				if (newVal.X > limit.X)
					limit = new Vector2(newVal.X, limit.Y);
				if (newVal.Y < limit.Y)
					limit = new Vector2(limit.X, newVal.Y);

			}

			DebugMessage.List( limit);
			return limit;
		}


	}

	public class DataCollection
	{
		public Guid MeshGuid;
		public Dictionary<int, Vector3> Data = new Dictionary<int, Vector3>();
		public DataCollection()
		{

		}
	}

	public class MorphInstructions
	{
		public int MorphValuesIndex;

		public DataCollection[] DataCollection;

		public byte Type;

		public MorphInstructions()
		{ }

		/// <summary>
		/// Values of Type that are not slider types. A triangle slider gives one instruction per
		/// affected mesh with one value and one collection, which BodyMorph applies like type 0.
		/// </summary>
		public enum MorphInstructionType : byte
		{
			VerticesTriangular = 0
		}
	}
}
