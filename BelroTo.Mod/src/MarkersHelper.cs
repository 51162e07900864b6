/*
 * Builds render entities and meshes that mark filled areas, outlines, lines, terrain tiles and
 * hexagons on the world scene, and positions on-screen flag indicators. The land markers sample a
 * polygon on a grid of square cells. Each kept point is dropped to ground height plus an altitude,
 * and cells that the polygon edge cuts are clipped and fan-triangulated. Border and line markers
 * instead extrude a ribbon sideways from each point. Most entity builders finish the same way: the
 * mesh goes into a Model with one LOD range and one material part, then into an Entity with an
 * identity model transform, which is attached to World.Scene. TurnPolygon and
 * UpdateLocationIndicatorPos are extension methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelroTo.Mod.Gui1.Controls.Hud;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Logging;
using Network = BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
	internal static class MarkersHelper
	{
		#region Fields and properties
		/// <summary>
		/// Shared static logger; only the legacy land marker and the two hexagon builders write
		/// debug lines to it.
		/// </summary>
		static EpicLogger _logger = new EpicLogger(typeof(MarkersHelper));
		#endregion Fields and properties

		#region Public methods
		/// <summary>
		/// Copies the points into a new Polygon and hands it to the grid-based CreateLandMarker
		/// with the default altitude of 0.1 and no UV.
		/// </summary>
		public static Entity CreateLandMarker(Vector3[] polygon, uint color)
		{
			return CreateLandMarker(new Polygon() { Vertices = new List<Vector3>(polygon) }, color);
		}

		public static Entity CreateLandMarker(Vector2[] polygon, uint color)
		{
			// Each 2D point is lifted through XYY into a Vector3; the resulting Z does not matter,
			// because CreateLandMarker replaces every Z with sampled ground height.
			return CreateLandMarker(new Polygon() { Vertices = new List<Vector3>(polygon.Select(x => x.XYY)) }, color);
		}

		public static Entity CreateCircleLandMarker(Vector3 position, float radius, uint color, int steps = 15)
		{
			List<Vector3> polygon = new List<Vector3>(15);
			// Spacing between points, so that steps points span one full turn; the default of 15
			// gives 24 between neighbours.
			float increment = 360f/steps;
			for (int i = 0; i < steps; i++)
			{
				polygon.Add(MathHelper.RadialPosition(position, increment * i, radius));
			}
			// Goes through the Vector3[] overload, so the circle is filled as a land marker rather
			// than outlined.
			return CreateLandMarker(polygon.ToArray(), color);
		}

		/// <summary>
		/// Drapes a filled polygon over the terrain. A grid of square cells covering the bounding
		/// box is walked, and each cell corner inside the polygon becomes a shared vertex at ground
		/// height plus alt. A cell with all four corners inside becomes two triangles. Any other
		/// cell is clipped into a smaller polygon made of its inside corners, the input vertices
		/// inside it and the edge crossings; that piece is sorted around its centroid and fanned.
		/// uv of 0 gives no texture coordinates, a positive value stretches them over the bounding
		/// box, and a negative value tiles them in world units.
		/// </summary>
		public static Entity CreateLandMarker(Polygon polygon, uint color, float alt = .1f, float uv = 0f)
		{

			System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();

			watch.Start();
			// Target number of cells along the longer bounding side before cells are widened; see
			// metersPerCell.
			int CELLS_PER_RESOLUTION_TILE = 20;

			// The terrain tile under the first vertex sets the sample spacing, and it is reused
			// for direct height reads when the whole polygon fits inside it.
			Vector2Int startingPoint = TerrainHelper.GetTerrainTile(polygon.GlobalVertices[0]);

			TerrainTile terrainTile = World.Scene.Terrain.GetTile(startingPoint);
			// Resolution counts the samples along a tile edge, so Resolution - 1 is the number of
			// gaps between them.
			int resolution = terrainTile.Resolution - 1;

			float baseTileSize = World.Scene.Terrain.TileSize / resolution;
			float minX = polygon.Vertices.Min(point => point.X);
			float minY = polygon.Vertices.Min(point => point.Y);
			float maxX = polygon.Vertices.Max(point => point.X);
			float maxY = polygon.Vertices.Max(point => point.Y);

			// True when both bounding-box corners map to the starting tile; heights can then be
			// read from terrainTile by sample index instead of through a world lookup per point.
			bool onlyOneTerrainTile = TerrainHelper.GetTerrainTile(new Vector2(minX, minY)).Equals(startingPoint) && TerrainHelper.GetTerrainTile(new Vector2(maxX, maxY)).Equals(startingPoint);

			// Number of terrain samples one grid cell spans, at least 1, grown so the longer
			// bounding side needs about CELLS_PER_RESOLUTION_TILE cells. Example: a 400-unit
			// polygon over 2-unit samples gives 400 / 2 / 20 = 10, so each cell is 20 units wide;
			// a 10-unit polygon gives 0.25, which is raised to 1.
			int metersPerCell = (int)Math.Ceiling(Math.Max(1f, Math.Max(maxX - minX, maxY - minY) / baseTileSize / CELLS_PER_RESOLUTION_TILE));

			float tileSize = baseTileSize * metersPerCell;

			// Grid indices are multiples of tileSize in world space. Example with tileSize 2: minX
			// 5 gives ceil(2.5) - 1 = 2 (x = 4), and maxX 9 gives ceil(4.5) = 5 (x = 10), so the
			// grid covers the box with a margin.
			int gridMinX = (int)Math.Ceiling(minX / tileSize) - 1; //Performance, not precision, these could casue to allow input outside of bounds
			int gridMinY = (int)Math.Ceiling(minY / tileSize) - 1;
			int gridMaxX = (int)Math.Ceiling(maxX / tileSize);
			int gridMaxY = (int)Math.Ceiling(maxY / tileSize);

			// Origin of the starting terrain tile in grid cells; it turns a grid corner index back
			// into a sample index of that tile.
			Vector2 terrainOffset = new TerrainPixel(startingPoint, Vector2Int.Zero).Position().XY / tileSize;

			List<MeshVertex> vertices = new List<MeshVertex>();
			List<uint> indices = new List<uint>();

			// The bounds span the polygon's XY box and a fixed Z range of -100 to 1000, not the
			// sampled heights.
			BoundingVolume boundingVolume = new BoundingVolume(new Vector3(minX, minY, -100), new Vector3(maxX, maxY, 1000));

			// One column and one row larger than the corner count gridMax - gridMin + 1, so the +1
			// corners of the last cells still fit in the cache.
			int arrX = gridMaxX - gridMinX + 2;
			int arrY = gridMaxY - gridMinY + 2;

			// Per-corner cache indexed by (x - gridMinX) + (y - gridMinY) * arrX. A value of -1
			// marks a corner found outside the polygon, and other non-zero values hold the
			// corner's index in vertices, so adjacent cells share corner vertices instead of
			// resampling them.
			int[] verticeUsedAt = new int[arrX * arrY];

			// Every Add to vertices is paired with an increment of this counter, so it always
			// equals the next free vertex index.
			int newPointCounter = 0;
			int cellCounter = 0;

			// Longer side of the bounding box; dividing by it maps positive-uv coordinates onto
			// 0..uv across that side.
			float uvScale = Math.Max(maxX - minX, maxY - minY);

			for (int cellIndexX = gridMinX; cellIndexX < gridMaxX; cellIndexX++)
			{
				for (int cellIndexY = gridMinY; cellIndexY < gridMaxY; cellIndexY++)
				{
					cellCounter++;

					bool[] valid = new bool[4];
					int[] vertexIndices = new int[4];

					// Corner order in grid units: 0 = (x, y), 1 = (x, y+1), 2 = (x+1, y), 3 =
					// (x+1, y+1).
					for (int pointIndex = 0; pointIndex < 4; pointIndex++)
					{
						int x = pointIndex < 2 ? cellIndexX : cellIndexX + 1;
						int y = pointIndex % 2 == 0 ? cellIndexY : cellIndexY + 1;
						int acessIndex = x - gridMinX + ((y - gridMinY) * arrX);

						if (verticeUsedAt.Length <= acessIndex)
							DebugMessage.List(pointIndex, acessIndex, gridMinX, gridMaxX, gridMinY, gridMaxY, x, y, verticeUsedAt.Length, cellIndexX, cellIndexY, metersPerCell);

						if (verticeUsedAt[acessIndex] == 0)
						{
							Vector3 newVector = new Vector3(x * tileSize, y * tileSize, 0);

							if (polygon.IsPointInsidePolygon(newVector.X, newVector.Y))
							{
								valid[pointIndex] = true;

								if (onlyOneTerrainTile)
								{
									// Converts a grid corner to a sample index: (x -
									// terrainOffset.X) * metersPerCell counts samples from the
									// tile origin, because each cell spans metersPerCell samples.
									Vector2Int p2 = new Vector2Int(((x - terrainOffset.X) * metersPerCell).Round(), ((y - terrainOffset.Y) * metersPerCell).Round());
									newVector.Z = terrainTile.GetHeight(p2) + alt;
								}
								else
								{
									// The polygon spans more than one tile, so each corner looks
									// up the terrain pixel under its own position.
									newVector.Z = TerrainHelper.PosToTerrainPixel(newVector).GetHeight() + alt;
								}

								// Example with uv -4: a corner at x = 10 gets U = 10 / 4 = 2.5, so
								// the texture repeats every 4 world units. With uv 2, a corner at
								// maxX on the longer side gets U = 2.
								vertices.Add(new MeshVertex()
								{
									Position = newVector,
									Color = uint.MaxValue,
									UV = uv == 0 ? Vector2.Zero : uv > 0 ? new Vector2(((newVector.X - minX) / uvScale * uv), ((newVector.Y - minY) / uvScale * uv)) : new Vector2(newVector.X / -uv, newVector.Y / -uv)
								});

								vertexIndices[pointIndex] = newPointCounter;
								verticeUsedAt[acessIndex] = newPointCounter++;
								continue;
							}

							// Reached only for a corner outside the polygon; caching -1 means
							// later cells skip the inside test and mark the corner invalid.
							verticeUsedAt[acessIndex] = -1;
						}
						else
						{
							// Reuses the cached result. A cached -1 makes the corner invalid, and
							// the partial-cell path below only reads corners whose valid flag is
							// set.
							vertexIndices[pointIndex] = verticeUsedAt[acessIndex];

							valid[pointIndex] = (vertexIndices[pointIndex] != -1);

							continue;
						}
					}

					// Fully inside cell: the triangles (1, 0, 2) and (1, 2, 3) split the square
					// along the diagonal from corner 1 to corner 2.
					if (valid.All(b => b))
					{
						indices.Add((uint)vertexIndices[1]);
						indices.Add((uint)vertexIndices[0]);
						indices.Add((uint)vertexIndices[2]);
						indices.Add((uint)vertexIndices[1]);
						indices.Add((uint)vertexIndices[2]);
						indices.Add((uint)vertexIndices[3]);
						continue;
					}

					Polygon validTriPolygon = new Polygon();
					// Maps the XY of each inside corner to its existing vertex index, so those
					// points are not added again after sorting.
					Dictionary<Vector2, int> newVertices = new Dictionary<Vector2, int>();

					// Corners are taken in the order 0, 1, 3, 2, which walks around the square
					// instead of across it.
					if (valid[0])
					{
						newVertices.Add(vertices[vertexIndices[0]].Position.XY, vertexIndices[0]);
					}
					if (valid[1])
					{
						newVertices.Add(vertices[vertexIndices[1]].Position.XY, vertexIndices[1]);
					}
					if (valid[3])
					{
						newVertices.Add(vertices[vertexIndices[3]].Position.XY, vertexIndices[3]);
					}
					if (valid[2])
					{
						newVertices.Add(vertices[vertexIndices[2]].Position.XY, vertexIndices[2]);
					}

					if (valid[0])
					{
						validTriPolygon.Vertices.Add(vertices[vertexIndices[0]].Position);
					}
					if (valid[1])
					{
						validTriPolygon.Vertices.Add(vertices[vertexIndices[1]].Position);
					}
					if (valid[3])
					{
						validTriPolygon.Vertices.Add(vertices[vertexIndices[3]].Position);
					}
					if (valid[2])
					{
						validTriPolygon.Vertices.Add(vertices[vertexIndices[2]].Position);
					}

					// Input vertices lying strictly inside this cell are also corners of the
					// clipped piece.
					foreach (Vector3 vert in polygon.Vertices)
					{
						// Like the corner positions, these bounds are compared in world units
						// scaled by tileSize.
						if (vert.X > (cellIndexX) * tileSize && vert.X < (cellIndexX + 1) * tileSize && vert.Y > (cellIndexY) * tileSize && vert.Y < (cellIndexY + 1) * tileSize)
						{
							validTriPolygon.Vertices.Add(vert);
						}
					}

					// Cell corners in world units: p1 top-left, p2c bottom-left, p3 bottom-right
					// and p4 top-right. The four tests below therefore cover the left, bottom,
					// right and top sides.
					Vector3 p1 = new Vector3((cellIndexX) * tileSize, (cellIndexY + 1) * tileSize, 0);
					Vector3 p2c = new Vector3((cellIndexX) * tileSize, (cellIndexY) * tileSize, 0);
					Vector3 p3 = new Vector3((cellIndexX + 1) * tileSize, (cellIndexY) * tileSize, 0);
					Vector3 p4 = new Vector3((cellIndexX + 1) * tileSize, (cellIndexY + 1) * tileSize, 0);

					Vector3 intersect;

					// Every crossing of a polygon edge with one of the four cell sides becomes an
					// extra point of the piece.
					for (int i = 0; i < polygon.Vertices.Count - 1; i++)
					{
						if (GeomHelper.FindLineIntersection2D(polygon.Vertices[i], polygon.Vertices[i + 1], p1, p2c, out intersect))
							validTriPolygon.Vertices.Add(intersect);
						if (GeomHelper.FindLineIntersection2D(polygon.Vertices[i], polygon.Vertices[i + 1], p2c, p3, out intersect))
							validTriPolygon.Vertices.Add(intersect);
						if (GeomHelper.FindLineIntersection2D(polygon.Vertices[i], polygon.Vertices[i + 1], p3, p4, out intersect))
							validTriPolygon.Vertices.Add(intersect);
						if (GeomHelper.FindLineIntersection2D(polygon.Vertices[i], polygon.Vertices[i + 1], p4, p1, out intersect))
							validTriPolygon.Vertices.Add(intersect);
					}

					// The same tests for the closing edge between the last and the first vertex,
					// which the loop above does not visit.
					if (GeomHelper.FindLineIntersection2D(polygon.Vertices[0], polygon.Vertices[polygon.Vertices.Count - 1], p1, p2c, out intersect))
						validTriPolygon.Vertices.Add(intersect);
					if (GeomHelper.FindLineIntersection2D(polygon.Vertices[0], polygon.Vertices[polygon.Vertices.Count - 1], p2c, p3, out intersect))
						validTriPolygon.Vertices.Add(intersect);
					if (GeomHelper.FindLineIntersection2D(polygon.Vertices[0], polygon.Vertices[polygon.Vertices.Count - 1], p3, p4, out intersect))
						validTriPolygon.Vertices.Add(intersect);
					if (GeomHelper.FindLineIntersection2D(polygon.Vertices[0], polygon.Vertices[polygon.Vertices.Count - 1], p4, p1, out intersect))
						validTriPolygon.Vertices.Add(intersect);

					// Sorting around the average of the collected points orders them into a ring
					// so they can be fanned.
					Vector3 center = GeomHelper.Vector3Average(validTriPolygon.Vertices);

					validTriPolygon.SortClockwise(center);

					// Every point of the piece, including reused corners, gets the scene's ground
					// height plus alt.
					List<Vector3> targetedVectors = validTriPolygon.Vertices.Select(point =>
					{
						point.Z = TerrainHelper.GetGroundHeight(World.Scene, point) + alt;
						return point;
					}).ToList();

					vertexIndices = new int[targetedVectors.Count];

					for (int i = 0; i < targetedVectors.Count; i++)
					{
						Vector3 point = targetedVectors[i];

						// Points whose XY matches an inside corner reuse that corner's index;
						// crossings and interior input vertices are appended as new vertices.
						if (!newVertices.TryGetValue(point.XY, out vertexIndices[i]))
						{
							vertices.Add(new MeshVertex()
							{
								Position = point,
								Color = uint.MaxValue,
								UV = uv == 0 ? Vector2.Zero : uv > 0 ? new Vector2(((point.X - minX) / uvScale * uv), ((point.Y - minY) / uvScale * uv)) : new Vector2(point.X / -uv, point.Y / -uv)
							});

							vertexIndices[i] = newPointCounter++;
						}
					}

					// Fans out from the first sorted point: a piece with n points yields n - 2
					// triangles (0, i, i+1).
					for (int i = 1; i < targetedVectors.Count - 1; i++)
					{
						indices.Add((uint)vertexIndices[0]);
						indices.Add((uint)vertexIndices[i]);
						indices.Add((uint)vertexIndices[i + 1]);
					}
				}
			}

			watch.Stop();
			watch.Restart();

			// All vertex colors are white; the caller's color is applied as the model part color
			// below.
			Mesh mesh = Mesh.CreateAndLoad(vertices.ToArray(), indices.ToArray(), boundingVolume);

			Model model = new Model();
			// One level of detail, visible from distance 0 to 100000.
			model.AddLod(new Vector2(0, 100000));
			model.AddPart(0, mesh, Assets.Get<Material>("/mod/icons/areas/tileCoverUi"), color);
			model.EndUpdate();

			Entity entity = new Entity();
			entity.AddModelInstance(model, Transform.Identity);
			entity.EndUpdate();
			// The entity is attached to World.Scene only after both the model and the entity
			// updates have been ended.
			entity.Scene = World.Scene;


			watch.Stop();

			return entity;
		}

		/// <summary>
		/// Builds a closed band along the polygon outline. For each vertex i, vertex 2i sits on the
		/// ground at the point, and vertex 2i+1 is moved borderSize against the Right axis of a
		/// transform looking toward the next vertex. The band therefore lies on the same side of
		/// every edge. The edge from i to j becomes the triangles (2j, 2i+1, 2i) and (2j, 2j+1,
		/// 2i+1). TReturnType Mesh returns only the mesh, Entity returns a placed entity, and any
		/// other type throws after the entity has been attached to the scene.
		/// </summary>
		public static TReturnType CreateBorderMarker<TReturnType>(Polygon polygon, uint color, float alt = .1f, float borderSize = 1.1f, float uv = 0f, bool falloff = true, List<bool> hiddenPoints = null, float startLod = 0f) where TReturnType : ScriptingObject
		{
			float minX = polygon.Vertices.Min(point => point.X);
			float minY = polygon.Vertices.Min(point => point.Y);
			float maxX = polygon.Vertices.Max(point => point.X);
			float maxY = polygon.Vertices.Max(point => point.Y);

			List<MeshVertex> meshVertices = new List<MeshVertex>();
			List<uint> meshIndices = new List<uint>();

			BoundingVolume boundingVolume = new BoundingVolume(new Vector3(minX, minY, -100), new Vector3(maxX, maxY, 1000));

			Transform currentTransform = Transform.Identity;

			MeshVertex meshVertex = new MeshVertex();
			meshVertex.Color = color;

			for (int i = 0; i < polygon.Vertices.Count; i++)
			{
				int j = i + 1;

				// Wraps the last point back to index 0 so the final edge closes the outline.
				if (j == polygon.Vertices.Count)
				{
					j = 0;
				}

				meshVertex.Position = GeomHelper.ToGround(polygon.Vertices[i]) + new Vector3(0, 0, alt);

				// Restores the full color at each point, because the outer vertex of the previous
				// point had its top byte cleared below.
				if (falloff)
				{
					meshVertex.Color = color;
				}

				// hiddenPoints overrides both colors of point i, and a hidden point gets 0. The
				// list needs at least one entry per polygon vertex.
				if (hiddenPoints != null)
				{
					meshVertex.Color = hiddenPoints[i] ? 0u : color;
				}

				meshVertices.Add(meshVertex);

				// The transform sits on the grounded point and faces the next vertex; its Right
				// axis gives the sideways direction for this edge.
				currentTransform = currentTransform.ReplaceTranslation(meshVertex.Position).LookAt(polygon.Vertices[j]);

				meshVertex.Position = GeomHelper.ToGround(meshVertex.Position - (currentTransform.Right * borderSize)) + new Vector3(0, 0, alt);

				//This takes care of "overhanging" edges and duplicated lines
				if (i != 0)
				{
					// meshVertices holds two entries per earlier point. Entries 2i-2 and 2i-1 are
					// the previous point's inner and outer vertices, and 2i is this point's inner
					// vertex, added just above.
					Vector2 line1Start = meshVertices[i * 2 - 2].Position.XY;
					Vector2 line1End = meshVertices[i * 2 - 1].Position.XY;

					Vector2 line2Start = meshVertices[i * 2].Position.XY;
					Vector2 line2End = meshVertex.Position.XY;

					// When this point's inner-to-outer segment crosses the previous point's, the
					// new outer vertex is placed onto the previous outer vertex, which collapses
					// the overlap.
					if (GeomHelper.FasterLineSegmentIntersection(line1Start, line1End, line2Start, line2End))
					{
						meshVertex.Position = meshVertices[i * 2 - 1].Position;
					}
				}


				if (falloff)
				{
					// Clearing the top byte keeps RGB but zeroes alpha, so the band fades toward
					// its outer edge.
					meshVertex.Color = 0x00FFFFFF & meshVertex.Color;
				}

				meshVertices.Add(meshVertex);

				// These indices may name point j's vertices before they are added. For the last
				// point, j is 0, whose vertices already exist.
				meshIndices.AddRange(new uint[] { (uint)(j * 2), (uint)(i * 2 + 1), (uint)(i * 2) });
				meshIndices.AddRange(new uint[] { (uint)(j * 2), (uint)(j * 2 + 1), (uint)(i * 2 + 1) });
			}

			Mesh mesh = Mesh.CreateAndLoad(meshVertices.ToArray(), meshIndices.ToArray(), boundingVolume);

			// In the Mesh case the method returns before any Model or Entity is created.
			if (typeof(TReturnType) == typeof(Mesh))
			{
				return mesh as TReturnType;
			}

			Model model = new Model();
			model.AddLod(new Vector2(startLod, 100000));
			model.AddPart(0, mesh, Assets.Get<Material>("/mod/icons/areas/tileCoverUi"), color);
			model.EndUpdate();

			Entity entity = new Entity();
			entity.AddModelInstance(model, Transform.Identity);
			entity.EndUpdate();
			entity.Scene = World.Scene;

			if (typeof(TReturnType) == typeof(Entity))
			{
				return entity as TReturnType;
			}

			// Reached for any TReturnType other than Mesh or Entity.
			throw new Exception();
		}

		/// <summary>
		/// Builds an open ribbon. Each point gives a centre vertex at 3i and two side vertices at
		/// 3i+1 and 3i+2, borderSize to either side. color is indexed per point; its last entry
		/// repeats when it is too short, so it must not be empty. The side vertices fade to
		/// transparent only when falloff is true.
		/// </summary>
		public static Entity CreateLineMarker(Vector2[] line, uint[] color, float alt = .1f, float borderSize = 1.1f, float uv = 0f, bool falloff = true, float lodStart = 0f)
		{
			// A ribbon needs at least one segment, so fewer than two points return null.
			if (line.Length < 2)
			{
				return null;
			}

			float minX = line.Min(point => point.X);
			float minY = line.Min(point => point.Y);
			float maxX = line.Max(point => point.X);
			float maxY = line.Max(point => point.Y);

			List<MeshVertex> meshVertices = new List<MeshVertex>();
			List<uint> meshIndices = new List<uint>();

			BoundingVolume boundingVolume = new BoundingVolume(new Vector3(minX, minY, -100), new Vector3(maxX, maxY, 1000));

			Transform currentTransform = Transform.Identity;

			MeshVertex meshVertex = new MeshVertex();

			for (int i = 0; i < line.Length; i++)
			{
				int j = i + 1;

				meshVertex.Position = GeomHelper.ToGround(line[i]) + new Vector3(0, 0, alt);
				// Setting Color here also undoes the alpha clearing applied to the previous
				// point's side vertices.
				meshVertex.Color = color.Length > i ? color[i] : color.Last();

				meshVertices.Add(meshVertex);

				currentTransform = currentTransform.ReplaceTranslation(meshVertex.Position);

				// The last point has no next point. It looks back at the previous one and turns
				// 180 degrees, so Right points to the same side as on the earlier segments.
				if (j == line.Length)
				{
					currentTransform = currentTransform.LookAt(new Vector3(line[i - 1], 0));
					currentTransform = currentTransform.RotateUp(MathHelper.Rad180Degrees);
				}
				else
				{
					currentTransform = currentTransform.LookAt(new Vector3(line[j], 0));
				}

				Vector3 pos = meshVertex.Position;
				// k = 1 places vertex 3i+1 at pos - Right * borderSize; k = -1 places 3i+2 on the
				// opposite side.
				for (int k = 1; k >= -1; k -= 2)
				{
					meshVertex.Position = GeomHelper.ToGround(pos - (currentTransform.Right * borderSize * k)) + new Vector3(0, 0, alt);
					if (falloff)
					{
						meshVertex.Color = 0x00FFFFFF & meshVertex.Color;
					}
					meshVertices.Add(meshVertex);
				}

				// The last point only adds its three vertices; its segment was indexed in the
				// previous iteration.
				if (j == line.Length)
				{
					break;
				}

				// Each segment gets one quad per side. The first pair of triangles joins the
				// centre and +1 vertices of points i and j, and the second pair joins the centre
				// and +2 vertices.
				meshIndices.AddRange(new uint[] { (uint)(j * 3), (uint)(i * 3 + 1), (uint)(i * 3) });
				meshIndices.AddRange(new uint[] { (uint)(j * 3), (uint)(j * 3 + 1), (uint)(i * 3 + 1) });

				meshIndices.AddRange(new uint[] { (uint)(j * 3), (uint)(i * 3 + 2), (uint)(i * 3) });
				meshIndices.AddRange(new uint[] { (uint)(j * 3), (uint)(j * 3 + 2), (uint)(i * 3 + 2) });
			}

			Mesh mesh = Mesh.CreateAndLoad(meshVertices.ToArray(), meshIndices.ToArray(), boundingVolume);

			Model model = new Model();
			model.AddLod(new Vector2(lodStart, 100000));
			// The part color is white, so the per-point vertex colors alone set the tint.
			model.AddPart(0, mesh, Assets.Get<Material>("/mod/icons/areas/tileCoverUi"), uint.MaxValue);
			model.EndUpdate();

			Entity entity = new Entity();
			entity.AddModelInstance(model, Transform.Identity);
			entity.EndUpdate();
			entity.Scene = World.Scene;

			return entity;
		}

		/// <summary>
		/// Land marker that walks a grid of single terrain samples aligned to MapHelper.MinCorner,
		/// samples ground height for every point, and emits each triangle with its own three
		/// vertices through AddFace, so no vertices are shared. Cell clipping follows the same
		/// steps as CreateLandMarker. UVs are written only for a positive uv, after all faces
		/// exist, and the material is tileCover instead of tileCoverUi.
		/// </summary>
		public static Entity CreateLandMarkerOld(Polygon polygon, uint color, float alt = .1f, float uv = 0f)
		{

			// The sample spacing comes from the terrain tile at index (0, 0).
			int resolution = World.Scene.Terrain.GetTile(Vector2Int.Zero).Resolution - 1;

			float baseTileSize = World.Scene.Terrain.TileSize / resolution;
			float minX = polygon.Vertices.Min(point => point.X);
			float minY = polygon.Vertices.Min(point => point.Y);
			float maxX = polygon.Vertices.Max(point => point.X);
			float maxY = polygon.Vertices.Max(point => point.Y);

			// Subtracting the remainder snaps min and max down onto the grid through
			// MapHelper.MinCorner, and max then gets one more step. Example with spacing 2 and
			// corner 0: minX 5 becomes 4, and maxX 9 becomes 8 + 2 = 10.
			float gridMinX = minX - ((minX - MapHelper.MinCorner.X) % baseTileSize); //Performance, not precision, these could causes to allow input outside of bounds
			float gridMinY = minY - ((minY - MapHelper.MinCorner.Y) % baseTileSize);
			float gridMaxX = maxX - ((maxX - MapHelper.MinCorner.X) % baseTileSize) + baseTileSize;
			float gridMaxY = maxY - ((maxY - MapHelper.MinCorner.Y) % baseTileSize) + baseTileSize;

			Mesh mesh = new Mesh();
			_logger.Debug("Created mesh: Create land marker old");

			DebugMessage.List(gridMinX, gridMinY, gridMaxX, gridMaxY, baseTileSize);

			// Cell origins step by baseTileSize from the snapped minimum up to just below gridMax
			// plus one more step.
			for (float x = gridMinX; x < gridMaxX + baseTileSize; x += baseTileSize)
			{
				for (float y = gridMinY; y < gridMaxY + baseTileSize; y += baseTileSize)
				{

					float x2 = x + baseTileSize;
					float y2 = y + baseTileSize;

					// Inside tests for the four cell corners; each flag decides whether the corner
					// built from the same coordinates is added below.
					bool bl = polygon.IsPointInsidePolygon(x, y2);
					bool br = polygon.IsPointInsidePolygon(x, y);
					bool tr = polygon.IsPointInsidePolygon(x2, y);
					bool tl = polygon.IsPointInsidePolygon(x2, y2);

					Vector3 topLeft = new Vector3(x, y2, 0);
					Vector3 bottomLeft = new Vector3(x, y, 0);
					Vector3 bottomRight = new Vector3(x2, y, 0);
					Vector3 topRight = new Vector3(x2, y2, 0);

					if (br & bl & tr & tl)
					{
						topLeft.Z = TerrainHelper.GetGroundHeight(World.Scene, topLeft) + alt;
						bottomLeft.Z = TerrainHelper.GetGroundHeight(World.Scene, bottomLeft) + alt;
						bottomRight.Z = TerrainHelper.GetGroundHeight(World.Scene, bottomRight) + alt;
						topRight.Z = TerrainHelper.GetGroundHeight(World.Scene, topRight) + alt;

						AddFace(mesh, bottomLeft, topLeft, topRight);
						AddFace(mesh, bottomLeft, topRight, bottomRight);
						continue;
					}

					// Partial cell: the inside corners, the input vertices strictly inside the
					// cell and the edge crossings form the clipped piece.
					Polygon newPolygon = new Polygon();

					if (bl)
						newPolygon.Vertices.Add(topLeft);
					if (br)
						newPolygon.Vertices.Add(bottomLeft);
					if (tr)
						newPolygon.Vertices.Add(bottomRight);
					if (tl)
						newPolygon.Vertices.Add(topRight);

					foreach (Vector3 vert in polygon.Vertices)
					{
						if (vert.X > x && vert.X < x2 && vert.Y > y && vert.Y < y2)
						{
							newPolygon.Vertices.Add(vert);
						}
					}
					Vector3 intersect;
					for (int i = 0; i < polygon.Vertices.Count -1; i++)
					{
						if (GeomHelper.FindLineIntersection2D(polygon.Vertices[i], polygon.Vertices[i+1], topLeft, bottomLeft, out intersect))
							newPolygon.Vertices.Add(intersect);
						if (GeomHelper.FindLineIntersection2D(polygon.Vertices[i], polygon.Vertices[i+1], bottomLeft, bottomRight, out intersect))
							newPolygon.Vertices.Add(intersect);
						if (GeomHelper.FindLineIntersection2D(polygon.Vertices[i], polygon.Vertices[i+1], bottomRight, topRight, out intersect))
							newPolygon.Vertices.Add(intersect);
						if (GeomHelper.FindLineIntersection2D(polygon.Vertices[i], polygon.Vertices[i + 1], topRight, topLeft, out intersect))
							newPolygon.Vertices.Add(intersect);
					}

					// The closing edge from the last input vertex back to the first.
					if (GeomHelper.FindLineIntersection2D(polygon.Vertices[0], polygon.Vertices[polygon.Vertices.Count -1], topLeft, bottomLeft, out intersect))
						newPolygon.Vertices.Add(intersect);
					if (GeomHelper.FindLineIntersection2D(polygon.Vertices[0], polygon.Vertices[polygon.Vertices.Count -1], bottomLeft, bottomRight, out intersect))
						newPolygon.Vertices.Add(intersect);
					if (GeomHelper.FindLineIntersection2D(polygon.Vertices[0], polygon.Vertices[polygon.Vertices.Count -1], bottomRight, topRight, out intersect))
						newPolygon.Vertices.Add(intersect);
					if (GeomHelper.FindLineIntersection2D(polygon.Vertices[0], polygon.Vertices[polygon.Vertices.Count -1], topRight, topLeft, out intersect))
						newPolygon.Vertices.Add(intersect);

					Vector3 center = GeomHelper.Vector3Average(newPolygon.Vertices);

					newPolygon.SortClockwise(center);

					List<Vector3> targetedVectors = newPolygon.Vertices.Select(point => {
						point.Z = TerrainHelper.GetGroundHeight(World.Scene, point) + alt;
						return point;
					}).ToList();

					for (int i = 1; i < targetedVectors.Count - 1; i++)
					{
						// AddFace writes c, b, a, so this triangle is stored as (0, i, i+1), the
						// same winding as the fan in CreateLandMarker.
						AddFace(mesh, targetedVectors[i + 1], targetedVectors[i], targetedVectors[0]);
					}
				}
			}

			// A positive uv stretches the texture over the longer bounding side; zero or negative
			// uv leaves the UVs as created.
			if (uv > 0)
			{
				float uvScale = Math.Max(maxX - minX, maxY - minY);

				for (int i = 0; i < mesh.Vertices.Count; i++)
				{
					MeshVertex vertex = mesh.Vertices[i];
					vertex.UV = new Vector2((vertex.Position.X - minX) / uvScale * uv, (vertex.Position.Y - minY) / uvScale * uv);
					mesh.Vertices[i] = vertex;
				}
			}

			mesh.EndUpdate(MeshUpdateFlags.Update | MeshUpdateFlags.UpdateHierarchy | MeshUpdateFlags.UpdateTangentVectors);

			Model model = new Model();
			model.AddLod(new Vector2(0, 100000));
			model.AddPart(0, mesh, Assets.Get<Material>("/mod/icons/areas/tileCover"), color);
			model.EndUpdate();

			Entity entity = new Entity();
			entity.AddModelInstance(model, Transform.Identity);
			entity.EndUpdate();
			entity.Scene = World.Scene;

			return entity;
		}

		/// <summary>
		/// Square with half-width size around center, flat at center.Z, so size 10 gives a 20 by 20
		/// square. Each corner goes through AddClockwise with center as the reference point.
		/// </summary>
		public static Polygon CreateSquarePolygon(Vector3 center, float size = 10f)
		{
			Polygon output = new Polygon();
			output.AddClockwise(new Vector3(center.X -size, center.Y - size, center.Z), center);
			output.AddClockwise(new Vector3(center.X -size, center.Y + size, center.Z), center);
			output.AddClockwise(new Vector3(center.X +size, center.Y - size, center.Z), center);
			output.AddClockwise(new Vector3(center.X +size, center.Y + size, center.Z), center);
			
			return output;
		}

		/// <summary>
		/// Triangle pointing along +X. Its base runs at X - size from Y - size to Y + size, and its
		/// tip sits at X + 2 * size on the centre line; size 10 puts the base at -10 and the tip at
		/// +20.
		/// </summary>
		public static Polygon CreateArrowPolygon(Vector3 center, float size = 10f)
		{
			Polygon output = new Polygon();
			output.AddClockwise(new Vector3(center.X -size, center.Y + size, center.Z), center);
			output.AddClockwise(new Vector3(center.X -size, center.Y - size, center.Z), center);
			output.AddClockwise(new Vector3(center.X +size * 2, center.Y        , center.Z), center);
			
			return output;
		}
		#endregion Public methods

		#region Helper methods

		/// <summary>
		/// Rotates the polygon's local vertices about Z to face the XY direction of rotation, and
		/// writes the results, offset by the polygon's translation, into Vertices. The angle comes
		/// from Atan2 in degrees, so (0, 1, 0) turns by 90 and (-1, 0, 0) by 180. Each call starts
		/// again from LocalVertices, so repeated calls do not add up.
		/// </summary>
		public static void TurnPolygon(this Polygon polygon, Vector3 rotation)
		{
			float angle = Mathf.Degrees((float)Math.Atan2(rotation.Y, rotation.X));
			for (int i = 0; i < polygon.LocalVertices.Count; i++)
			{
				Vector3 target = polygon.LocalVertices[i];

				target = target.RotateZ(angle);

				polygon.Vertices[i] = target + polygon.Position.Translation;
			}
		}

		/// <summary>
		/// White vertex at the given position, used by AddFace.
		/// </summary>
		static MeshVertex CreateVertex(Vector3 position)
		{
			return new MeshVertex()
			{
				Position = position,
				Color = uint.MaxValue
			};
		}

		/// <summary>
		/// Appends three new vertices in the order c, b, a and one triangle over them, so every
		/// face owns its vertices; count - 3 is the index of c.
		/// </summary>
		static void AddFace(Mesh mesh, Vector3 a, Vector3 b, Vector3 c)
		{
			mesh.Vertices.Add(CreateVertex(c));
			mesh.Vertices.Add(CreateVertex(b));
			mesh.Vertices.Add(CreateVertex(a));
			uint count = (uint)mesh.Vertices.Count;
			mesh.Indices.Add(count - 3u);
			mesh.Indices.Add(count - 2u);
			mesh.Indices.Add(count - 1u);
		}
		#endregion Helper methods

		/// <summary>
		/// Calculates the ground position in front of the viewer with distance in meters.
		/// </summary>
		/// <param name="distance">The distance from the viewer.</param>
		/// <param name="terrainOnly">Whether only the terrain is used to find the ground height.</param>
		/// <returns>
		///   <para>The point on the ground in front of the viewer</para>
		/// </returns>
		public static Vector3 CalculateCursorPosition(float distance = 2f, bool terrainOnly = true)
		{
			// Moves from the upright form of the camera pose along its Forward by distance, then
			// replaces Z with the ground height under that point.
			Transform transform = TransformHelper.TurnPositionUpright(Camera.ViewerPosition);

			Vector3 target = transform.Translation + (transform.Forward * distance);

			target.Z = TerrainHelper.GetGroundHeight(World.Scene, target, terrainOnly);

			return target;
		}

		/// <summary>
		/// Maps value between min and max onto a blue, cyan, green, yellow, red, white ramp and
		/// returns the color from Helper.ColorToUInt with alpha 1. A value exactly at min returns
		/// 0, and values below min or above max clamp to the first or last color. Example: a value
		/// halfway gives 0.5 * 5 = 2.5, so index 2 (green) and index 3 (yellow) are mixed at 0.5,
		/// giving (0.5, 1, 0).
		/// </summary>
		public static uint GetHeatMapColor(float value, float min, float max, bool black = false)
		{
			value = (value - min) / (max - min);

			if (value == 0)
			{
				return 0x00000000;
			}

			Vector3[] colors = new Vector3[]
			{
				new Vector3(0, 0, 1),
				new Vector3(0, 1, 1),
				new Vector3(0, 1, 0),
				new Vector3(1, 1, 0),
				new Vector3(1, 0, 0),
				new Vector3(1, 1, 1),
			};

			int index1;
			int index2;
			float interpolation = 0;

			if (value <= 0)
			{
				index1 = index2 = 0;
			}
			else if (value >= 1f)
			{
				index1 = index2 = colors.Length - 1;
			}
			else
			{
				// Six colors leave five gaps; index1 is the lower color and interpolation is the
				// fraction toward the next one.
				value *= colors.Length - 1;
				index1 = (int)Math.Floor(value);
				index2 = index1 + 1;
				interpolation = value - index1;
			}

			// NaN input lands in the interpolation branch, and this check returns 0 before the
			// indices computed there are used.
			if (float.IsNaN(value))
			{
				return 0x00000000;
			}

			return Helper.ColorToUInt(
				(colors[index2].X - colors[index1].X) * interpolation + colors[index1].X,
				(colors[index2].Y - colors[index1].Y) * interpolation + colors[index1].Y,
				(colors[index2].Z - colors[index1].Z) * interpolation + colors[index1].Z,
				1f);
		}

		/// <summary>
		/// Builds a colored grid overlay for one terrain tile. Vertices sit at cell centres spaced
		/// TileSize / (resolution + 1) in local coordinates, each set to ToGround of its local XY
		/// plus height. Two triangles join each vertex with its right and upper neighbours, except
		/// in the last row and column. The entity is then moved to TileSize times the tile index
		/// plus the terrain offset and drawn with the default material at any distance.
		/// </summary>
		public static Entity CreateTerrainTileOverlay(Vector2Int activeTile, int resolution, float height, uint color = 0xFFFFFFFF)
		{

			int verticesCount = resolution + 1;

			MeshVertex[] vertices = new MeshVertex[verticesCount * verticesCount];
			// Six indices per cell; the slots for cells in the last row and column are left at
			// zero.
			uint[] indices = new uint[resolution * resolution * 6];

			float gridSize = World.Scene.Terrain.TileSize / verticesCount;

			new TerrainPixel(activeTile, Vector2Int.Zero);

			for (int y = 0; y < resolution; y++)
			{
				for (int x = 0; x < resolution; x++)
				{
					Vector3 position = GeomHelper.ToGround(new Vector2(gridSize * .5f + gridSize * x, gridSize * .5f + gridSize * y)) + new Vector3(0, 0, height);
					MeshVertex meshVertex = new MeshVertex
					{
						Position = position,
						Color = color
					};
					vertices[x + y * resolution] = meshVertex;

					if (x != resolution - 1 && y != resolution - 1)
					{
						int i = (x + y * resolution) * 6;

						//Triangle 1
						indices[i++] = (uint)(x + y * resolution);
						indices[i++] = (uint)(x + 1 + y * resolution);
						indices[i++] = (uint)(x + (y + 1) * resolution);

						//Triangle 2
						indices[i++] = (uint)(x + 1 + (y + 1) * resolution);
						indices[i++] = (uint)(x + (y + 1) * resolution);
						indices[i++] = (uint)(x + 1 + y * resolution);
					}
				}

			}

			// The bounds span one tile in local XY and reach up to 10000 in Z.
			Mesh mesh = Mesh.CreateAndLoad(vertices, indices, new BoundingVolume(Vector3.Zero, new Vector3(World.Scene.Terrain.TileSize, World.Scene.Terrain.TileSize, 10000f)));

			Model model = new Model();
			// An LOD range up to infinity keeps the overlay visible at every distance.
			model.AddLod(new Vector2(0, float.PositiveInfinity));
			model.AddPart(0, mesh, Assets.Get<Material>("/core/default"), uint.MaxValue);
			model.EndUpdate();

			Entity entity = new Entity();
			entity.AddModelInstance(model, Transform.Identity);
			entity.Position = new Transform(new Vector3(World.Scene.Terrain.TileSize * activeTile.X + World.Scene.Terrain.Offset.X, World.Scene.Terrain.TileSize * activeTile.Y + World.Scene.Terrain.Offset.Y, 0));
			entity.EndUpdate();
			entity.Scene = World.Scene;

			return entity;
		}

		/// <summary>
		/// Fills a hexagon from its first six points as six triangles (i, i+1, centre); the centre
		/// is stored at index 6 as the average of those points. Every vertex shares the same
		/// normal, tangent and color because one vertex value is reused. UV is the XY position
		/// divided by 100, so the texture repeats every 100 units. The mesh is flat at Z 0, and its
		/// bounds come from the same six points.
		/// </summary>
		public static Mesh CreateHexagon(Vector2[] hexagonVertices)
		{
			MeshVertex[] vertices = new MeshVertex[7];
			uint[] indices = new uint[3 * 6];

			MeshVertex vertex = new MeshVertex
			{
				Position = new Vector3(hexagonVertices.Take(6).Aggregate((a, b) => a + b) / 6f, 0f),
				Normal = Vector3.Up,
				Color = 0xFFFFFFFFu,
				Tangent = Vector3.Right
			};
			vertex.UV = vertex.Position.XY / 100f;
			vertices[6] = vertex;
			for (int i = 0; i < 6; i++)
			{
				vertex.Position = new Vector3(hexagonVertices[i], 0f);
				vertex.UV = vertex.Position.XY/100f;
				vertices[i] = vertex;
				indices[i * 3] = (uint)i;
				// The last rim vertex wraps to index 0 to close the ring.
				indices[i * 3 + 1] = (uint)(i == 5 ? 0 : i + 1);
				indices[i * 3 + 2] = 6u;
			}
			Mesh mesh = Mesh.Create(vertices, indices, new BoundingVolume(
				new Vector3(hexagonVertices.Take(6).Min(v => v.X), hexagonVertices.Take(6).Min(v => v.Y), 0f),
				new Vector3(hexagonVertices.Take(6).Max(v => v.X), hexagonVertices.Take(6).Max(v => v.Y), 0f)));
			_logger.Debug("Create mesh: hexagon");
			mesh.EndUpdate(MeshUpdateFlags.UpdateTangentVectors);

			return mesh;
		}

		/// <summary>
		/// Outline form of the hexagon: six rim vertices in a translucent color and one triangle
		/// per side. Each triangle's first two indices name the same vertex, so it has zero area
		/// and lies on the edge from i to the next rim point.
		/// </summary>
		public static Mesh CreateHexagonWireframe(Vector2[] hexagonVertices)
		{
			MeshVertex[] vertices = new MeshVertex[6];
			uint[] indices = new uint[3 * 6];

			for (int i = 0; i < 6; i++)
			{
				vertices[i] = new MeshVertex
				{
					Position = new Vector3(hexagonVertices[i], 0f),
					Color = 0x20FF0000
				};
				indices[i * 3] = (uint)i;
				indices[i * 3 + 1] = (uint)i;
				indices[i * 3 + 2] = (uint)(i == 5 ? 0 : i + 1);
			}
			Mesh mesh = Mesh.Create(vertices, indices, new BoundingVolume(
				new Vector3(hexagonVertices.Take(6).Min(v => v.X), hexagonVertices.Take(6).Min(v => v.Y), 0f),
				new Vector3(hexagonVertices.Take(6).Max(v => v.X), hexagonVertices.Take(6).Max(v => v.Y), 0f)));
			_logger.Debug("Create mesh: hexagon wireframe");
			mesh.EndUpdate(MeshUpdateFlags.UpdateTangentVectors);

			return mesh;
		}

		/// <summary>
		/// Updates the location indicator position.
		/// </summary>
		/// <param name="indicator">The indicator.</param>
		/// <param name="indicatorPosition">The position of the object adorned by the indicator.</param>
		/// <param name="controlOffset">The offset from the indicator center.</param>
		public static void UpdateLocationIndicatorPos(this FlagIndicator indicator, Vector3 indicatorPosition, Vector3 controlOffset)
		{
			// The point plus controlOffset is projected to view coordinates. Without a Backing,
			// points in front of the viewer are clamped to the 0..1 range, and points behind it
			// are pinned to the top edge with X mirrored. With a Backing, the backing is centred
			// on the projected point and the indicator sits at (5, 5). Without one, the indicator
			// is clamped so it stays fully inside UI.Size.
			Vector3 viewerPosition = Camera.ViewerPosition.Translation;

			Vector3 viewerForward = Camera.ViewerPosition.Forward;

			Agent myAgent = Network.Network.MyPlayer.Agent;

			Vector2 v2 = World.View.Project(indicatorPosition + controlOffset).XY;

			float distance = GeomHelper.GetDistance2D(indicatorPosition, viewerPosition);

			// Distance is measured in XY from the player's agent when there is one, and from the
			// camera otherwise.
			if (myAgent != null)
			{
				distance = GeomHelper.GetDistance2D(indicatorPosition, myAgent.Position.Translation);
			}

			if (indicator.Backing == null)
			{
				if (GeomHelper.IsInFrontOf(indicatorPosition, viewerPosition, viewerForward))
				{
					if (v2.X < 0f)
					{
						v2.X = 0f;
					}
					if (v2.X > 1f)
					{
						v2.X = 1f;
					}
					if (v2.Y < 0f)
					{
						v2.Y = 0f;
					}
					if (v2.Y > 1f)
					{
						v2.Y = 1f;
					}
				}
				else
				{
					// A point behind the viewer projects mirrored, so X is flipped after clamping;
					// for example, 1.3 clamps to 1 and becomes 0, the left edge.
					v2.Y = 0f;
					if (v2.X < 0f)
					{
						v2.X = 0f;
					}
					if (v2.X > 1f)
					{
						v2.X = 1f;
					}
					v2.X = 1f - v2.X;
				}
			}

			if (indicator.Backing != null)
			{
				// Centres the backing on the projected point by subtracting half its size; these
				// coordinates are not clamped.
				Point backingPos = new Point(v2.X * UI.Size.X - indicator.Backing.Size.Width/2f,
					v2.Y * UI.Size.Y - indicator.Backing.Size.Height/2f);
				indicator.Backing.Position = backingPos;

				indicator.Position = new Point(5, 5);
			}
			else
			{
				// The upper clamp bound is the UI size minus the indicator size, which keeps the
				// whole indicator on screen.
				Point imagePos = new Point(Mathf.Clamp(v2.X * UI.Size.X, 0f, UI.Size.X - indicator.Size.Width),
					Mathf.Clamp(v2.Y * UI.Size.Y, 0f, UI.Size.Y - indicator.Size.Height));
				indicator.Position = imagePos;
			}
			indicator.Distance = distance;
		}

	}
}
