/*
 * Stores a placed prop as a blueprint id, a transform and string metadata, and reads or writes it
 * in the map's binary format. Save always writes the metadata block after the transform; Load
 * reads it only when asked and ignores any read failure there, so maps without that block still
 * load.
 */
using BelroTo.Sdk.Internals;
using System.Collections.Generic;

namespace BelroTo.Mod
{
	public class MapProp
	{
		public System.Guid Blueprint { get; set; }
		public Transform Transform { get; set; }

		public void Load(MapBinaryReader stream, bool loadMetaData)
		{
			Blueprint = stream.ReadGuid();
			Transform = stream.ReadTransform();

			if (loadMetaData)
			{
				try //backwards compatibility, when older maps don't have Metadata
				{
					var count = stream.ReadInt32();
					for (var i = 0; i < count; i++)
					{
						var key = stream.ReadString();
						var value = stream.ReadString();
						Metadata.Add(key, value);
					}
				}
				catch { }
			}
		}

		public void Save(MapBinaryWriter stream)
		{
			stream.WriteGuid(Blueprint);
			stream.WriteTransform(Transform);

			stream.WriteInt32(Metadata.Count);
			foreach (var item in Metadata)
			{
				stream.WriteString(item.Key);
				stream.WriteString(item.Value);
			}
		}

		public override string ToString()
		{
			return Blueprint.ToString();
		}

		/// <summary>
		/// Initialised here so Load and Save can use it without a null check.
		/// </summary>
		public Dictionary<string, string> Metadata = new Dictionary<string, string>();
	}
}
