/*
 * Builds a scene entity along a 3D path from three sources: blueprint meshes bent to follow the
 * path, prop models scattered inside and beside it, and optional terrain height edits beneath it.
 * CreateEntity reseeds the random generator from Seed, disposes any earlier entity, splits the
 * path into transforms and keeps them in _tempPositions. ApplyTerraforming reads that list, so
 * CreateEntity must run first, as CreateAll does. Each edited terrain pixel is recorded per tile
 * in TrailManager's shared _modifiedTerrainIndices. Clone copies every setting but gives the copy
 * Seed + 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Trail;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Logic.Trail.TrailMesh
{
	public class TrailMesh : Trail3D
	{
		public bool Active;
		public float InnerModelsDistance;
		/// <summary>
		/// A placement that passes the overlap test is kept only when a NextFloat(0, 1) draw is
		/// below this value, so higher values keep more models.
		/// </summary>
		public float InnerModelsDensity = 0.5f;
		public float OuterModelsDistance;
		/// <summary>
		/// Divisor used to round a blueprint's Length into the number of path transforms that one
		/// bent mesh piece spans.
		/// </summary>
		public float TrailMeshSegmentDistance = 1;

		public bool IsTerraforming;
		/// <summary>
		/// X is the flat half-width, with its absolute value used; Y is the width of the blend band
		/// beyond X; Z is added to the trail height.
		/// </summary>
		public Vector3 TerraformingDistance;
		public Vector2 VegetationDisplacement;

		public List<TrailBlueprint> Blueprints = new List<TrailBlueprint>();
		public List<TrailDecal> Decals = new List<TrailDecal>();

		public List<TrailMaterial> Materials = new List<TrailMaterial>();
		public List<TrailModel> InnerModels = new List<TrailModel>();

		public List<TrailModel> OuterModels = new List<TrailModel>();

		public int Seed;
		/// <summary>
		/// Recreated from Seed on every CreateEntity, so rebuilding repeats the same sequence of
		/// draws.
		/// </summary>
		private Random2 _rnd;
		public Entity Entity;
		/// <summary>
		/// Written by CreateEntity and read by ApplyTerraforming; it is null until CreateEntity has
		/// run.
		/// </summary>
		private List<Transform> _tempPositions;

		public TrailMesh(string name, int seed) : base(name)
		{
			Seed = seed;
			_rnd = new Random2(seed);
		}

		/// <summary>
		/// Leaves Seed at 0 and _rnd null until CreateEntity reseeds.
		/// </summary>
		public TrailMesh()
		{
		}

		/// <summary>
		/// Copies only the Trail3D settings; Seed stays 0 and _rnd stays null.
		/// </summary>
		public TrailMesh(Trail3D trail3D)
		{
			DebugMessage.Add("create new trail");
			LeadingTransformRotate = trail3D.LeadingTransformRotate;
			Loop = trail3D.Loop;
			MaxSidewaysRotation = trail3D.MaxSidewaysRotation;
			Name = trail3D.Name;
			Points = trail3D.Points;
			RotateNormal = trail3D.RotateNormal;
			TrailSegmentAccountForZDistance = trail3D.TrailSegmentAccountForZDistance;
			TrailSegmentDistance = trail3D.TrailSegmentDistance;
			VerticalOffset = trail3D.VerticalOffset;
		}

		/// <summary>
		/// Builds the entity and applies terraforming that updates heights only, not physics.
		/// </summary>
		public override void Finalise()
		{
			CreateAll();
		}

		/// <summary>
		/// Detaches the entity from the scene before disposing it, and clears the field so repeated
		/// calls do nothing.
		/// </summary>
		public override void Disable()
		{
			if (Entity != null)
			{
				Entity.Scene = null;
				Entity.Dispose();
				Entity = null;
			}
		}

		/// <summary>
		/// Order matters because terraforming uses the transforms CreateEntity stores. With
		/// visualOnly false, terrain physics is updated as well.
		/// </summary>
		public void CreateAll(bool visualOnly = true)
		{
			CreateEntity();
			ApplyTerraforming(visualOnly);
		}

		public Entity CreateEntity()
		{
			_rnd = new Random2(Seed);
			if (Entity != null)
			{
				Entity.Scene = null;
				Entity.Dispose();
				Entity = null;
			}

			var entity = new Entity();
			entity.Scene = World.Scene;

			_tempPositions = SplitIntoTransforms();
			// Both builders draw from _rnd, so running the bent model first affects which props
			// are chosen and where they go.
			CreateBentModel(entity, _tempPositions);
			CreateIndividualModels(entity, _tempPositions);
			Entity = entity;
			return Entity;
		}

		public void ApplyTerraforming(bool visualOnly)
		{
			ApplyTerraformingAdvanced(_tempPositions, visualOnly);
		}

		/// <summary>
		/// For each pair of consecutive transforms, builds a quad whose corners are offset sideways
		/// by X + Y plus one pixel, visits every terrain tile its corners span, and reshapes the
		/// pixels inside the strip.
		/// </summary>
		private void ApplyTerraformingAdvanced(List<Transform> positions, bool visualOnly)
		{
			if (!IsTerraforming)
				return;

			var terraformingDistance = TerraformingDistance;
			// A negative X still gives a positive width. The sign is checked again further down to
			// lower the flat core by |X|. Example: X = -2, Y = 3 gives a core 2 wide, a blend out
			// to 5, and the core lowered by 2.
			if (terraformingDistance.X < 0)
				terraformingDistance.X = -terraformingDistance.X;

			// First() throws on an empty list, so the path needs at least one transform.
			var currentTile = TerrainHelper.GetTerrainTile(positions.First().Translation);
			if (!TrailManager._modifiedTerrainIndices.ContainsKey(currentTile))
				TrailManager._modifiedTerrainIndices.Add(currentTile, new HashSet<Vector2Int>());

			var resolution = World.Scene.Terrain.GetTile(currentTile).Resolution;
			// World units per height pixel. It is recomputed for each visited tile, because tiles
			// can differ in resolution.
			var pixelSize = World.Scene.Terrain.TileSize / resolution;

			var edges = new Vector2[4];
			var points = new[]
			{
				new Vector2Int(),
				new Vector2Int()
			};
			var trailPoints = new Dictionary<Vector2Int, float>();
			// iterate through whole positions, calculate each trail segment and iterate through it
			for (var i = 0; i < positions.Count; ++i)
			{
				// The last transform has no next one to form a segment with.
				if (i == positions.Count - 1)
					continue;

				var current = positions[i];
				var next = positions[i + 1];

				// calculate borders
				edges[0] = (current.Translation - current.Right * (terraformingDistance.X + terraformingDistance.Y + pixelSize)).XY;
				edges[1] = (next.Translation - next.Right * (terraformingDistance.X + terraformingDistance.Y + pixelSize)).XY;
				edges[2] = (current.Translation + current.Right * (terraformingDistance.X + terraformingDistance.Y + pixelSize)).XY;
				edges[3] = (next.Translation + next.Right * (terraformingDistance.X + terraformingDistance.Y + pixelSize)).XY;

				var tempOwningTiles = new[]
				{
					TerrainHelper.GetTerrainTile(edges[0].XYY),
					TerrainHelper.GetTerrainTile(edges[1].XYY),
					TerrainHelper.GetTerrainTile(edges[2].XYY),
					TerrainHelper.GetTerrainTile(edges[3].XYY)
				};
				// The loop covers the full min..max tile rectangle, so tiles lying between the
				// corner tiles are also visited.
				for (var tileX = tempOwningTiles.Min(x => x.X); tileX <= tempOwningTiles.Max(x => x.X); ++tileX)
				{
					for (var tileY = tempOwningTiles.Min(x => x.Y); tileY <= tempOwningTiles.Max(x => x.Y); ++tileY)
					{
						var owningTile = new Vector2Int(tileX, tileY);

						if (!TrailManager._modifiedTerrainIndices.ContainsKey(owningTile))
							TrailManager._modifiedTerrainIndices.Add(owningTile, new HashSet<Vector2Int>());

						var terrainTile = World.Scene.Terrain.GetTile(owningTile);
						resolution = terrainTile.Resolution;
						pixelSize = World.Scene.Terrain.TileSize / resolution;

						// World position of this tile's origin.
						var pos = new Vector2(World.Scene.Terrain.TileSize * owningTile.X + World.Scene.Terrain.Offset.X,
							World.Scene.Terrain.TileSize * owningTile.Y + World.Scene.Terrain.Offset.Y);

						var localEdges = new Vector2[4];
						// Converts the corners to pixel coordinates local to this tile. Example:
						// pixelSize 2, tile origin x 100, corner x 90 gives -5.
						localEdges[0] = new Vector2(edges[0].X / pixelSize, edges[0].Y / pixelSize) - pos / pixelSize;
						localEdges[1] = new Vector2(edges[1].X / pixelSize, edges[1].Y / pixelSize) - pos / pixelSize;
						localEdges[2] = new Vector2(edges[2].X / pixelSize, edges[2].Y / pixelSize) - pos / pixelSize;
						localEdges[3] = new Vector2(edges[3].X / pixelSize, edges[3].Y / pixelSize) - pos / pixelSize;
						// Clamps into [0, resolution - 1] so the bounding box stays on this tile.
						// The -5 from the example above becomes 0.
						localEdges[0] = new Vector2(localEdges[0].X < 0 ? 0 :
							localEdges[0].X >= resolution ? resolution - 1 : localEdges[0].X,
							localEdges[0].Y < 0 ? 0 :
							localEdges[0].Y >= resolution ? resolution - 1 : localEdges[0].Y);
						localEdges[1] = new Vector2(localEdges[1].X < 0 ? 0 :
							localEdges[1].X >= resolution ? resolution - 1 : localEdges[1].X,
							localEdges[1].Y < 0 ? 0 :
							localEdges[1].Y >= resolution ? resolution - 1 : localEdges[1].Y);
						localEdges[2] = new Vector2(localEdges[2].X < 0 ? 0 :
							localEdges[2].X >= resolution ? resolution - 1 : localEdges[2].X,
							localEdges[2].Y < 0 ? 0 :
							localEdges[2].Y >= resolution ? resolution - 1 : localEdges[2].Y);
						localEdges[3] = new Vector2(localEdges[3].X < 0 ? 0 :
							localEdges[3].X >= resolution ? resolution - 1 : localEdges[3].X,
							localEdges[3].Y < 0 ? 0 :
							localEdges[3].Y >= resolution ? resolution - 1 : localEdges[3].Y);

						// The integer pixel bounding box of the clamped corners; it is also the
						// region passed to EndUpdate.
						points[0] = new Vector2Int((int)localEdges.Min(n => n.X), (int)localEdges.Min(n => n.Y));
						points[1] = new Vector2Int((int)localEdges.Max(n => n.X), (int)localEdges.Max(n => n.Y));
						for (var x = points[0].X; x <= points[1].X; ++x)
						{
							for (var y = points[0].Y; y <= points[1].Y; ++y)
							{
								if (x < 0 || x >= resolution || y < 0 || y >= resolution)
									continue;
								var xzPos = new Vector2(x * pixelSize, y * pixelSize) + pos;
								// Keeps a pixel only when IsLeft is true against the current cross
								// edge and false against the next one, which confines it to the
								// strip between the two edges.
								if (!(GeomHelper.IsLeft(edges[0].XY, edges[2].XY, xzPos) && !GeomHelper.IsLeft(edges[1].XY, edges[3].XY, xzPos)))
									continue;

								var index = new Vector2Int(x, y);

								var distanceCurr = GeomHelper.DistanceLinePoint(edges[0], edges[2], xzPos);
								var distanceNext = GeomHelper.DistanceLinePoint(edges[3], edges[1], xzPos);
								// Weight of the current transform. Example: 1 unit from the
								// current edge and 3 from the next gives 3 / 4 = 0.75.
								var percentageFromCurrent = distanceNext / (distanceCurr + distanceNext);

								// Blends the pixel's distances to the two centre points with that
								// weight.
								var distanceFromMid = (current.Translation.XY - xzPos).Length() * percentageFromCurrent;
								distanceFromMid += (next.Translation.XY - xzPos).Length() * (1 - percentageFromCurrent);

								var startZ = terrainTile.GetHeight(index);
								// A transform interpolated between current and next with the same
								// weight, used as the local trail frame.
								var transform = new Transform(
									Quaternion.FromVectors(current.Right * percentageFromCurrent + next.Right * (1 - percentageFromCurrent),
										current.Forward * percentageFromCurrent + next.Forward * (1 - percentageFromCurrent),
										current.Up * percentageFromCurrent + next.Up * (1 - percentageFromCurrent)),
									current.Translation * percentageFromCurrent + next.Translation * (1 - percentageFromCurrent));

								if (distanceFromMid <= terraformingDistance.X + terraformingDistance.Y)
								{
									var leftPoint = GeomHelper.IsLeft(transform.Translation.XY, transform.Translation.XY + transform.Forward.XY, xzPos);
									// Takes the height of the trail frame offset sideways toward
									// the pixel's side, so a banked trail tilts the terrain with
									// it.
									var z = leftPoint ? (transform.Translation - transform.Right * distanceFromMid).Z : (transform.Translation + transform.Right * distanceFromMid).Z;
									z += terraformingDistance.Z;

									if (distanceFromMid > terraformingDistance.X)
									{
										// Linear blend from the trail height down to the original
										// height. Example: X 2, Y 4, distance 3 gives factor 0.75.
										z = (1 - (distanceFromMid - terraformingDistance.X) / terraformingDistance.Y) * (z - startZ) + startZ;
									}
									else if (TerraformingDistance.X < 0)
										z -= terraformingDistance.X;
									terrainTile.SetHeight(index, z);
									// Records the pixel in the shared per-tile map of edited
									// pixels.
									TrailManager._modifiedTerrainIndices[owningTile].Add(index);
									if (!trailPoints.ContainsKey(index))
										trailPoints.Add(index, z);
								}
							}
						}

						// Pushes the edited heights to the tile for this bounding box, and physics
						// as well unless visualOnly.
						terrainTile.EndUpdate(visualOnly ? TerrainTileUpdateFlags.Heights : TerrainTileUpdateFlags.Heights | TerrainTileUpdateFlags.Physics, points[0], points[1]);
					}
				}
			}
		}

		/// <summary>
		/// Stamps a 31 by 31 sample grid around each interior transform onto the tile under the
		/// first transform. The samples reach ±1 along Forward and ±1.8 along Right (1.2 × 15 /
		/// 10).
		/// </summary>
		private void ApplyTerraforming(List<Transform> positions)
		{
			if (!IsTerraforming)
				return;

			var currentTile = TerrainHelper.GetTerrainTile(positions.First().Translation);
			if (!TrailManager._modifiedTerrainIndices.ContainsKey(currentTile))
				TrailManager._modifiedTerrainIndices.Add(currentTile, new HashSet<Vector2Int>());

			var terrainTile = World.Scene.Terrain.GetTile(currentTile);
			var resolution = terrainTile.Resolution;
			var pixelSize = World.Scene.Terrain.TileSize / resolution;

			var trailPoints = new Dictionary<Vector2Int, float>();
			// iterate through whole positions, calculate each trail segment and iterate through it
			for (var i = 0; i < positions.Count; ++i)
			{
				// The first and last transforms are not stamped.
				if (i == 0 || i == positions.Count - 1)
					continue;

				var current = positions[i];
				var z = current.Translation.Z;

				for (var k = -15; k <= 15; ++k)
				{
					for (var l = -15; l <= 15; ++l)
					{
						var point = current.Translation + current.Forward * (l / 15f);
						point += current.Right * 1.2f * (k / 10f);
						z = point.Z;

						var pixel = TerrainHelper.PosToTerrainPixel(point);
						// Where samples share a pixel, the lowest height wins: a pixel already
						// holding a lower value is skipped.
						if (!trailPoints.ContainsKey(pixel.Pixel))
							trailPoints.Add(pixel.Pixel, z);
						else if (trailPoints[pixel.Pixel] < z)
							continue;
						trailPoints[pixel.Pixel] = z;
						terrainTile.SetHeight(pixel.Pixel, z);
						TrailManager._modifiedTerrainIndices[currentTile].Add(pixel.Pixel);
					}
				}

				// Refreshes a square of ±10 × pixelSize pixels, truncated to int, around the
				// transform's pixel.
				terrainTile.EndUpdate(TerrainTileUpdateFlags.Heights, TerrainHelper.PosToTerrainPixel(current.Translation).Pixel.XY - (int)(10f * pixelSize), TerrainHelper.PosToTerrainPixel(current.Translation).Pixel.XY + (int)(10f * pixelSize));
			}
		}

		/// <summary>
		/// Places outer models along both sides of the path and inner models within a strip of
		/// half-width InnerModelsDistance.
		/// </summary>
		private void CreateIndividualModels(Entity entity, List<Transform> positions)
		{
			if (InnerModels.Count == 0 && OuterModels.Count == 0)
			{
				return;
			}

			// This early return also skips outer models.
			if (InnerModelsDistance <= 0)
			{
				return;
			}

			var previousPolygons = new List<Polygon>();
			var currentPolygons = new List<Polygon>();

			if (OuterModels.Count != 0)
			{
				// m is -1 and then 1, one pass for each side.
				for (var m = -1; m < 2; m += 2)
				{
					// Fractional index into positions: the integer part picks the segment and the
					// fraction blends along it.
					var i = 0f;
					while (true)
					{
						if ((int)i + 1 >= positions.Count)
						{
							break;
						}

						var sideStart = positions[(int)i].TranslateRight(OuterModelsDistance * m);
						var sideEnd = positions[(int)i + 1].TranslateRight(OuterModelsDistance * m);
						var sidePoint = TransformHelper.GetAlignedToGround(TransformHelper.MergeTransform(sideStart, sideEnd, i - (int)i));

						var trailModel = GetRandomModel(_rnd, OuterModels, out var model, out var t);
						// Small random tilts of up to ±0.2 about the up, right and forward axes.
						var transform = t.RotateUp(_rnd.NextFloat(-0.2f, 0.2f));
						transform = transform.RotateRight(_rnd.NextFloat(-0.2f, 0.2f));

						var propTransform = entity.Position.Local(sidePoint.Parent(transform.RotateForward(_rnd.NextFloat(-0.2f, 0.2f))));
						entity.AddModelInstance(model, propTransform);

						// Advances the index by the model's length plus spacing, times a factor
						// from 1 to 2. A step that is not positive would never end the loop, so it
						// throws.
						var step = (trailModel.Length + trailModel.DistanceBetweenModels) * _rnd.NextFloat(1, 2);
						i += step;
						if (step <= 0)
							throw new Exception();
					}
				}
			}

			if (InnerModels.Count != 0)
			{
				for (var index = 0; index < positions.Count - 1; ++index)
				{
					// The previous segment's footprints are kept so props do not overlap across
					// segment boundaries.
					previousPolygons = currentPolygons;
					currentPolygons = new List<Polygon>();

					var transform = positions[index];
					var nextTransform = positions[index + 1];
					// Quad covering this segment out to InnerModelsDistance on both sides.
					var poly = new Polygon();
					poly.AddClockwise(transform.Translation - transform.Right * InnerModelsDistance, transform.Translation);
					poly.AddClockwise(nextTransform.Translation - nextTransform.Right * InnerModelsDistance, transform.Translation);
					poly.AddClockwise(nextTransform.Translation + nextTransform.Right * InnerModelsDistance, transform.Translation);
					poly.AddClockwise(transform.Translation + transform.Right * InnerModelsDistance, transform.Translation);

					// Samples every 0.05 along the segment and every InnerModelsDistance / 20
					// across it.
					for (var lambda = 0f; lambda <= 1f; lambda += 0.05f)
					{
						for (var offset = -InnerModelsDistance; offset <= InnerModelsDistance; offset += InnerModelsDistance / 20f)
						{
							var point = TransformHelper.MergeTransform(transform, nextTransform, lambda);
							var vector = point.Translation.XY + point.Right.XY * offset;
							if (!poly.IsPointInPolygon(vector.XYY))
							{
								continue;
							}
							
							var trailModel = GetRandomModel(_rnd, InnerModels, out var model, out var t);
							// Jitters the point by up to ±Length on each axis, so it is checked
							// against the quad again.
							vector.X = _rnd.NextFloat(vector.X - trailModel.Length, vector.X + trailModel.Length);
							vector.Y = _rnd.NextFloat(vector.Y - trailModel.Length, vector.Y + trailModel.Length);

							if (!poly.IsPointInPolygon(vector.XYY))
							{
								continue;
							}

							float yaw;
							// The upper bound of the yaw comes from GetRelativePercentage between
							// the centre and the edge on the point's side; on the other side the
							// sign is flipped.
							if (GeomHelper.IsLeft(vector, transform.Translation.XY, nextTransform.Translation.XY))
							{
								yaw = _rnd.NextFloat(-0.02f, 1f - TransformHelper.GetRelativePercentage(vector, point.Translation.XY, point.Translation.XY - point.Right.XY * InnerModelsDistance));
							}
							else
							{
								yaw = -1f * _rnd.NextFloat(-0.02f, 1f - TransformHelper.GetRelativePercentage(vector, point.Translation.XY, point.Translation.XY + point.Right.XY * InnerModelsDistance));
							}

							point = TransformHelper.GetAlignedToGround(point.ReplaceTranslation(new Vector3(vector, point.Translation.Z)));
							var propTransform = entity.Position.Local(point.Parent(t.RotateUp(yaw)));
							// Footprint built from the model's bounding volume. It is rejected if
							// it meets any footprint in this segment or the previous one.
							var polygon = new Polygon(propTransform, model.BoundingVolume);
							if (currentPolygons.Any(p => p.Intersects(polygon)) || previousPolygons.Any(p => p.Intersects(polygon)))
							{
								continue;
							}
							// Added before the density check, so a spot dropped by density still
							// blocks later placements.
							currentPolygons.Add(polygon);

							if (_rnd.NextFloat(0, 1) >= InnerModelsDensity)
							{
								continue;
							}
							entity.AddModelInstance(model, propTransform);
						}
					}
				}
			}
			entity.EndUpdate();
		}

		/// <summary>
		/// Picks a model uniformly, loads it by Guid, and turns the offset by the Z rotation given
		/// in degrees. A random half-turn follows, then the X and Y rotations. Changing the order
		/// of draws changes the results of later placements.
		/// </summary>
		private TrailModel GetRandomModel(Random2 rnd, List<TrailModel> modelList, out Model model, out Transform t)
		{
			var trailModel = modelList[rnd.Next(modelList.Count)];
			model = Assets.Get<Model>(trailModel.Guid);
			t = new Transform(trailModel.Offset).RotateUp(Mathf.Radians(trailModel.Rotation.Z));
			if (rnd.NextBool())
				t = t.RotateUp(Mathf.Pi);

			t = t.RotateRight(Mathf.Radians(trailModel.Rotation.X)).RotateForward(Mathf.Radians(trailModel.Rotation.Y));
			return trailModel;
		}

		/// <summary>
		/// Nothing is built on a dedicated server. Only the first material and the first
		/// blueprint's tint are used.
		/// </summary>
		private void CreateBentModel(Entity entity, List<Transform> positions)
		{
			if (Materials == null || Materials.Count == 0
				|| Blueprints == null || Blueprints.Count == 0)
			{
				return;
			}

			if (Game.IsDedicatedServer)
			{
				return;
			}

			var material = Assets.Get<Material>(Materials[0].Guid);
			var model = new Model();
			model.AddLod(new Vector2(0, 100000));

			uint tint;

			for (var i = 0; i < positions.Count;)
			{
				var current = positions[i];
				var blueprint = GetRandomModel(_rnd);
				// Transforms spanned per piece. Example: Length 5.4 with distance 1 gives 5; with
				// distance 2, round(2.7) = 3, times 2 gives 6. A count of 0 abandons the whole
				// mesh.
				var count = (int)Math.Round(Math.Round(blueprint.Length / TrailMeshSegmentDistance) * TrailMeshSegmentDistance);
				if (count == 0)
					return;

				// Takes count + 1 transforms so each piece ends where the next one starts. The
				// last piece may get fewer.
				var transforms = positions.Skip(i).Take(count + 1).ToList();
				var finalMesh = PropsHelper.AdjustMeshVerticesToLine(blueprint.Mesh, transforms, blueprint.Length, current);

				if (finalMesh == null)
				{
					// A null result abandons the whole bent model, including the parts already
					// added.
					return;
				}

				model.AddPart(0, finalMesh, material, uint.MaxValue);

				i += count;
			}


			// Applies the first blueprint's tint to every part.
			tint = Assets.Get<Blueprint>(Blueprints[0].Guid).GetModel().GetTint(0, 0);
			for (var i = 0; i < model.GetPartCount(); ++i)
				model.SetTint(0, i, tint);

			model.EndUpdate(ModelUpdateFlags.GeometryPropertyChange);

			entity.AddModelInstance(model, Transform.Identity);

			entity.EndUpdate();
			// Culling is turned off for the whole entity.
			entity.Culling = false;
		}

		private TrailBlueprint GetRandomModel(Random2 rnd)
		{
			return Blueprints[rnd.Next(Blueprints.Count)];
		}

		public override Trail2D Clone(string newName)
		{
			// Clones through the Trail3D copy constructor, starts inactive, and deep-clones each
			// list item. The Entity is not copied.
			var clone = new TrailMesh(base.Clone(newName) as Trail3D) { Active = false };
			clone.Blueprints = new List<TrailBlueprint>(Blueprints.Select(x => x.Clone() as TrailBlueprint));
			clone.Decals = new List<TrailDecal>(Decals.Select(x => x.Clone() as TrailDecal));
			clone.Materials = new List<TrailMaterial>(Materials.Select(x => x.Clone() as TrailMaterial));
			clone.InnerModels = new List<TrailModel>(InnerModels.Select(x => x.Clone() as TrailModel));
			clone.OuterModels = new List<TrailModel>(OuterModels.Select(x => x.Clone() as TrailModel));
			clone.InnerModelsDistance = InnerModelsDistance;
			clone.InnerModelsDensity = InnerModelsDensity;
			clone.OuterModelsDistance = OuterModelsDistance;
			clone.IsTerraforming = IsTerraforming;
			clone.TerraformingDistance = TerraformingDistance;
			clone.VegetationDisplacement = VegetationDisplacement;
			clone.TrailMeshSegmentDistance = TrailMeshSegmentDistance;
			// Seed + 1 makes the clone's random placements differ from the source's.
			clone.Seed = Seed + 1;
			clone._rnd = new Random2(clone.Seed);
			return clone;
		}
	}
}
