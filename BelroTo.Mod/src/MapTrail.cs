/*
 * Reads and writes a trail in the map's binary format. A leading type byte selects Trail2D,
 * Trail3D or TrailMesh; each richer type's loader first calls the loader of the simpler type and
 * then reads its own fields, and the save methods write the same fields in the same order, so both
 * sides must change together. Point lists use a second type byte per point for line or bi-arc
 * points. A metadata block follows the trail, written always and read only on request.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Trail;
using BelroTo.Mod.Logic.Trail.TrailMesh;
using System;
using System.Collections.Generic;

namespace BelroTo.Mod
{
	public class MapTrail
	{
		/// <summary>
		/// Holds any of the three trail types.
		/// </summary>
		public Trail2D Trail;

		public MapTrail()
		{
		}

		public MapTrail(Trail3D trail)
		{
			Trail = trail;
		}

		public void Load(MapBinaryReader stream, bool loadMetaData)
		{
			// Tag 0, 1 or 2 matches the tag Save writes; any other value throws.
			var type = stream.ReadUInt8();
			switch (type)
			{
				case 0:
					Trail = LoadTrail2D<Trail2D>(stream);
					break;
				case 1:
					Trail = LoadTrail3D<Trail3D>(stream);
					break;
				case 2:
					Trail = LoadTrailMesh<TrailMesh>(stream);
					break;
				default:
					throw new NotImplementedException();
			}

			if (loadMetaData)
			{
				// Read failures in the metadata block are swallowed, leaving metadata partly or
				// wholly unread.
				try //backwards compatibility, when older maps don't have Metadata
				{
					var count = stream.ReadInt32();
					for (var i = 0; i < count; i++)
					{
						var key = stream.ReadString();
						var value = stream.ReadString();
						Trail.Metadata.Add(key, value);
					}
				}
				catch { }
			}
		}

		/// <summary>
		/// Passing the requested type down lets the 2D loader construct the most derived object,
		/// which is then filled layer by layer.
		/// </summary>
		private Trail3D LoadTrail3D<TTrailType>(MapBinaryReader stream) where TTrailType : new()
		{
			var t = LoadTrail2D<TTrailType>(stream) as Trail3D;

			t.TrailSegmentDistance = stream.ReadFloat();
			t.TrailSegmentAccountForZDistance = stream.ReadBool();
			t.MaxSidewaysRotation = stream.ReadFloat();
			t.VerticalOffset = stream.ReadFloat();
			t.LeadingTransformRotate = stream.ReadBool();
			t.RotateNormal = stream.ReadBool();

			return t;
		}

		private Trail2D LoadTrail2D<TTrailType>(MapBinaryReader stream) where TTrailType : new()
		{
			var t = new TTrailType() as Trail2D;

			t.Name = stream.ReadString();
			t.Loop = stream.ReadBool();
			LoadTrailPoints(stream, t);

			return t;
		}

		private TrailMesh LoadTrailMesh<TTrailType>(MapBinaryReader stream) where TTrailType : new()
		{
			var t = LoadTrail3D<TTrailType>(stream) as TrailMesh;

			t.IsTerraforming = stream.ReadBool();
			t.Seed = stream.ReadInt32();
			t.TerraformingDistance = stream.ReadFloat3();
			t.TrailMeshSegmentDistance = stream.ReadFloat();
			t.VegetationDisplacement = stream.ReadFloat2();

			t.Decals = new List<TrailDecal>();
			t.Blueprints = new List<TrailBlueprint>();
			t.Materials = new List<TrailMaterial>();
			{
				// List counts are a single byte, matching the byte Save writes.
				var count = stream.ReadUInt8();
				for (var i = 0; i < count; i++)
				{
					t.Decals.Add(new TrailDecal(stream.ReadGuid()));
				}
			}
			{
				var count = stream.ReadUInt8();
				for (var i = 0; i < count; i++)
				{
					t.Blueprints.Add(new TrailBlueprint(stream.ReadGuid()));
				}
			}
			{
				var count = stream.ReadUInt8();
				for (var i = 0; i < count; i++)
				{
					t.Materials.Add(new TrailMaterial(stream.ReadGuid()));
				}
			}

			// Maps of version 10 or older end here, so Active and the model lists keep whatever
			// the new object holds.
			if (MapFile.LoadedMapVersion <= 10) return t;

			t.Active = stream.ReadBool();

			t.InnerModels = new List<TrailModel>();
			{
				var count = stream.ReadUInt8();
				for (var i = 0; i < count; i++)
				{
					t.InnerModels.Add(new TrailModel(stream.ReadGuid())
					{
						DistanceBetweenModels = stream.ReadFloat(),
						StepMinOffset = stream.ReadFloat(),
						Offset = stream.ReadFloat3(),
						Rotation = stream.ReadFloat3(),
					});
				}
			}
			t.OuterModels = new List<TrailModel>();
			{
				var count = stream.ReadUInt8();
				for (var i = 0; i < count; i++)
				{
					t.OuterModels.Add(new TrailModel(stream.ReadGuid())
					{
						DistanceBetweenModels = stream.ReadFloat(),
						StepMinOffset = stream.ReadFloat(),
						Offset = stream.ReadFloat3(),
						Rotation = stream.ReadFloat3(),
					});
				}
			}
			t.InnerModelsDistance = stream.ReadFloat();
			t.InnerModelsDensity = stream.ReadFloat();
			t.OuterModelsDistance = stream.ReadFloat();

			return t;
		}

		private void LoadTrailPoints(MapBinaryReader stream, Trail2D trail)
		{
			var pointCount = stream.ReadInt32();
			// Each point is preceded by a tag: 0 for a line point, 1 for a bi-arc point.
			trail.Points = new List<TrailPoint>();
			for (var i = 0; i < pointCount; i++)
			{
				var type = stream.ReadUInt8();
				switch (type)
				{
					case 0:
						trail.Points.Add(LoadLinePoint<TrailPoint>(stream));
						break;
					case 1:
						trail.Points.Add(LoadBiArcPoint(stream));
						break;
					default:
						throw new NotImplementedException("type: " + type);
				}
			}
		}

		private TrailPoint LoadLinePoint<TTrailPoint>(MapBinaryReader stream) where TTrailPoint : new()
		{
			var p = new TTrailPoint() as TrailPoint;

			// A line point stores a 2D position and one float.
			p.p = stream.ReadFloat2();
			p.a = stream.ReadFloat();

			return p;
		}

		private TrailPointBiArc LoadBiArcPoint(MapBinaryReader stream)
		{
			// A bi-arc point adds a second 2D value, a signed byte and a minimum radius after the
			// line-point fields.
			var p = LoadLinePoint<TrailPointBiArc>(stream) as TrailPointBiArc;

			p.c = stream.ReadFloat2();
			p.ManualControlPoint = stream.ReadInt8();
			p.MinRadius = stream.ReadFloat();

			return p;
		}

		public void Save(MapBinaryWriter stream)
		{
			// Matches exact types only, so a subclass of these trail types throws instead of being
			// written as its base.
			var type = Trail.GetType();
			if (type == typeof(Trail2D))
			{
				stream.WriteUInt8(0);
				SaveTrail2D(stream);
			}
			else if (type == typeof(Trail3D))
			{
				stream.WriteUInt8(1);
				SaveTrail3D(stream);
			}
			else if (type == typeof(TrailMesh))
			{
				stream.WriteUInt8(2);
				SaveTrailMesh(stream);
			}
			else
			{
				throw new NotImplementedException();
			}

			stream.WriteInt32(Trail.Metadata.Count);
			foreach (var item in Trail.Metadata)
			{
				stream.WriteString(item.Key);
				stream.WriteString(item.Value);
			}
		}

		private void SaveTrail3D(MapBinaryWriter stream)
		{
			SaveTrail2D(stream);
			var t = Trail as Trail3D;
			stream.WriteFloat(t.TrailSegmentDistance);
			stream.WriteBool(t.TrailSegmentAccountForZDistance);
			stream.WriteFloat(t.MaxSidewaysRotation);
			stream.WriteFloat(t.VerticalOffset);
			stream.WriteBool(t.LeadingTransformRotate);
			stream.WriteBool(t.RotateNormal);
		}

		private void SaveTrail2D(MapBinaryWriter stream)
		{
			var t = Trail;
			stream.WriteString(t.Name);
			stream.WriteBool(t.Loop);
			SaveTrailPoints(stream);
		}

		private void SaveTrailMesh(MapBinaryWriter stream)
		{
			SaveTrail3D(stream);
			var t = Trail as TrailMesh;
			stream.WriteBool(t.IsTerraforming);
			stream.WriteInt32(t.Seed);
			stream.WriteFloat3(t.TerraformingDistance);
			stream.WriteFloat(t.TrailMeshSegmentDistance);
			stream.WriteFloat2(t.VegetationDisplacement);
			stream.WriteUInt8((byte)t.Decals.Count);
			foreach (var item in t.Decals)
			{
				stream.WriteGuid(item.Guid);
			}
			stream.WriteUInt8((byte)t.Blueprints.Count);
			foreach (var item in t.Blueprints)
			{
				stream.WriteGuid(item.Guid);
			}
			stream.WriteUInt8((byte)t.Materials.Count);
			foreach (var item in t.Materials)
			{
				stream.WriteGuid(item.Guid);
			}

			// Written always, while Load reads this part only for versions above 10.
			stream.WriteBool(t.Active);


			stream.WriteUInt8((byte)t.InnerModels.Count);
			foreach (var item in t.InnerModels)
			{
				stream.WriteGuid(item.Guid);
				stream.WriteFloat(item.DistanceBetweenModels);
				stream.WriteFloat(item.StepMinOffset);
				stream.WriteFloat3(item.Offset);
				stream.WriteFloat3(item.Rotation);
			}
			stream.WriteUInt8((byte)t.OuterModels.Count);
			foreach (var item in t.OuterModels)
			{
				stream.WriteGuid(item.Guid);
				stream.WriteFloat(item.DistanceBetweenModels);
				stream.WriteFloat(item.StepMinOffset);
				stream.WriteFloat3(item.Offset);
				stream.WriteFloat3(item.Rotation);
			}

			stream.WriteFloat(t.InnerModelsDistance);
			stream.WriteFloat(t.InnerModelsDensity);
			stream.WriteFloat(t.OuterModelsDistance);
		}

		private void SaveTrailPoints(MapBinaryWriter stream)
		{
			stream.WriteInt32(Trail.Points.Count);
			foreach (var p in Trail.Points)
			{
				// Exact-type checks, like Save, so the tag written decides which loader reads the
				// point back.
				if (p.GetType() == typeof(TrailPoint))
				{
					stream.WriteUInt8(0);
					SaveLinePoint(stream, p);
				}
				else if (p.GetType() == typeof(TrailPointBiArc))
				{
					stream.WriteUInt8(1);
					SaveBiArcPoint(stream, p as TrailPointBiArc);
				}
				else
				{
					throw new NotImplementedException();
				}
			}
		}

		private void SaveLinePoint(MapBinaryWriter stream, TrailPoint point)
		{
			stream.WriteFloat2(point.p);
			stream.WriteFloat(point.a);
		}

		private void SaveBiArcPoint(MapBinaryWriter stream, TrailPointBiArc point)
		{
			SaveLinePoint(stream, point);
			stream.WriteFloat2(point.c);
			stream.WriteInt8((sbyte)point.ManualControlPoint);
			stream.WriteFloat(point.MinRadius);
		}

		public override string ToString()
		{
			// Returns null when no trail is set.
			return Trail?.Name;
		}
	}
}
