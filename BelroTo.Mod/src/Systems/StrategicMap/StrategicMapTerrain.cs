/*
 * Builds a one-tile strategic terrain procedurally and holds it in CPU arrays: a 1025-square
 * height array and two 1024-square RGBA maps. The splat map holds grass, dirt, rock and snow
 * weights; the normal map holds an encoded normal with fog visibility in alpha. The constructor
 * sets the map file's bounds and terrain, then runs Generate. AddObjective flattens circles, and
 * the fog methods raise or lower alpha. Nothing reaches the scene until Commit, which first
 * installs shared textures, the material and the tile, and later updates them in place.
 */
using BelroTo.Common;
using BelroTo.Sdk.Internals;
using Simplex;
using System;
using System.Linq;
using World = BelroTo.Sdk.Internals.World;

namespace BelroTo.Mod.Systems.StrategicMap
{
    public class StrategicMapTerrain
    {
        MapTerrain terrain;
        StrategicMapHexGrid hexGrid;

        /// <summary>
        /// Texels per side of the splat and normal maps; heights use terrainRes + 1 samples per
        /// side.
        /// </summary>
        const int terrainRes = 1024;
        MapTerrainTile maptile;

        /// <summary>
        /// One byte each for grass, dirt, rock and snow weight per texel.
        /// </summary>
        byte[] splatData;
        /// <summary>
        /// RGB is the normal mapped from -1..1 to about 1..255; alpha is fog visibility, from
        /// fogLevel when hidden up to 255 when revealed.
        /// </summary>
        byte[] normalData;
        
        /// <summary>
        /// Static, so every instance shares the textures and material created by the first Commit.
        /// </summary>
        static Texture splatMap;
        static Texture normalMap;
        static Material material;

        static int octaves = 3;
        static double frequency = 3.5;
        static double exponent = 4.5;
        static double persistence = 1.2;
        static float amplitude = 50f;

        const byte fogLevel = 64;

        /// <summary>
        /// Thresholds on height divided by amplitude: grass fades out from 0 to 0.15, dirt from 0.2
        /// to 0.35, and rock from 2.
        /// </summary>
        float[] heightBlendStart = new float[] { 0f, 0.2f, 2f };
        float[] heightBlendEnd = new float[] { 0.15f, 0.35f, 2f };

        /// <summary>
        /// Per-octave weights that Noise indexes by octave number, so at most 8 octaves can be
        /// used.
        /// </summary>
        float[] octaveBlend = new float[] {
            1,
            1f / 2,
            1f / 2,
            1f / 2.5f,
            0.3f,
            0.35f,
            0.35f,
            0.35f
        };

        public StrategicMapTerrain(MapFile mapFile, StrategicMapHexGrid grid, Vector2 terrainOffset, float terrainSize)
        {
            hexGrid = grid;

            MapFile.LoadedMapVersion = MapFile.MAP_VERSION;

            mapFile.Name = "Generate";
            mapFile.Min = new Vector3(terrainOffset.X, terrainOffset.Y, 0);
            mapFile.Max = new Vector3(terrainOffset.X + terrainSize, terrainOffset.Y + terrainSize,0);
            
            // A single tile at (0,0) spans the whole terrain square.
            mapFile.Terrain = terrain = new MapTerrain
            {
                Size = terrainSize,
                TileCount = new Vector2Int(1, 1),
                Offset = terrainOffset
            };

            
            // 1024 × 1024 texels × 4 bytes, or 4 MiB per buffer.
            splatData = new byte[terrainRes * terrainRes * 4];
            normalData = new byte[terrainRes * terrainRes * 4];
            
            Generate();
        }

        /// <summary>
        /// Each octave shifts simplex output from -1..1 to 0..1, weights it by octaveBlend and
        /// doubles the frequency. Dividing by the weight sum keeps the total in 0..1. The power
        /// then flattens low ground: with exponent 4.5, 0.5 becomes about 0.044 while 0.9 stays
        /// about 0.62.
        /// </summary>
        private double Noise(double tx, double ty, double frequency, int octaves, double persistence, double exponent)
        {
            double total = 0;
            double maximum = 0;
            
            for (var octave = 0; octave < octaves; ++octave)
            {
                double noise = (SimplexNoise.Generate(
                    (float)(tx * frequency),
                    (float)(ty * frequency)
                ) + 1.0) * 0.5 * octaveBlend[octave];
                total += noise;
                maximum += octaveBlend[octave];
                frequency *= 2;
            }

             return System.Math.Pow(total / maximum, exponent);
        }

        /// <summary>
        /// Flattens terrain around a circle whose X/Y is a world position and W is its radius. The
        /// target height is the midpoint of the lowest and highest Noise value, sampled at the
        /// centre and at four diagonal points on the radius. Because it reads Noise rather than
        /// HeightData, earlier flattening does not shift it. The affected area reaches 1.5 × W.
        /// </summary>
        public void AddObjective(Vector4 circle)
        {
            double tx, ty;
            tx = (circle.X - terrain.Offset.X) / terrain.Size;
            ty = (circle.Y - terrain.Offset.Y) / terrain.Size;
            
            float h1 = (float)Noise(tx, ty, frequency, octaves, persistence, exponent);
            var minH = h1;
            var maxH = h1;

            for (int i = 0; i < 4; ++i)
            {
                var rad = i * Math.PI * 0.5f + Math.PI * 0.25f;
                var xOffset = tx + Math.Cos(rad) * circle.W / terrain.Size;
                var yOffset = ty + Math.Sin(rad) * circle.W / terrain.Size;
                var h2 = (float)Noise(xOffset, yOffset, frequency, octaves, persistence, exponent);
                minH = Math.Min(minH, h2);
                maxH = Math.Max(maxH, h2);
            }

            minH = minH * amplitude;
            maxH = maxH * amplitude;
            var avgH = (minH + maxH) * 0.5f;

            var circleR = circle.W * 1.5f;

            // Bounds are clamped to the texture range, so a circle near an edge stays inside the
            // arrays.
            int xLow = Math.Max(0, (int)Math.Floor((circle.X - terrain.Offset.X - circleR) * terrainRes / terrain.Size));
            int xHigh = Math.Min(terrainRes - 1, (int)Math.Ceiling((circle.X - terrain.Offset.X + circleR) * terrainRes / terrain.Size));
            int yLow = Math.Max(0, (int)Math.Floor((circle.Y - terrain.Offset.Y - circleR) * terrainRes / terrain.Size));
            int yHigh = Math.Min(terrainRes - 1, (int)Math.Ceiling((circle.Y - terrain.Offset.Y + circleR) * terrainRes / terrain.Size));

            // Squared limit in normalised units, compared with squared distances so no square root
            // is needed.
            var distLimit = (circleR / terrain.Size);
            distLimit *= distLimit;


            for (int x = xLow; x <= xHigh; ++x)
            {
                double xDiff = tx - ((double)x / terrainRes);
                for (int y = yLow; y <= yHigh; ++y)
                {
                    double yDiff = ty - ((double)y / terrainRes);
                    
                    double dist = xDiff * xDiff + yDiff * yDiff;
                    // Height rows hold terrainRes + 1 entries, unlike the texture rows.
                    var height = maptile.HeightData[y * (terrainRes + 1) + x];

                    // Samples already within 0.05 of the target keep their height, normal and
                    // splat weights.
                    if (height > (avgH + 0.05f) || height < (avgH - 0.05f))
                    {
                        
                        if (dist < distLimit)
                        {
                            // Keeps the original height in proportion to squared distance, from 0
                            // at the centre to nearly 1 at the rim. At half the radius lerp is
                            // 0.25, so the result is 0.25 × h + 0.75 × avgH.
                            var lerp = Mathf.Pow((float)dist / distLimit, 1f);
                            maptile.HeightData[y * (terrainRes + 1) + x] = height * lerp + avgH * (1 - lerp);

                            // Texture rows are flipped relative to height rows, as in Generate.
                            int yNormalOffset = (terrainRes - 1 - y) * terrainRes;
                            // Blends the normal toward (128, 128, 255), the encoded straight-up
                            // normal, with the same weight.
                            normalData[(yNormalOffset +  x) * 4] = (byte)(lerp * normalData[(yNormalOffset + x) * 4] + 128 * (1 - lerp));
                            normalData[(yNormalOffset +  x) * 4 + 1] = (byte)(lerp * normalData[(yNormalOffset + x) * 4 + 1] + 128 * (1 - lerp));
                            normalData[(yNormalOffset +  x) * 4 + 2] = (byte)(lerp * normalData[(yNormalOffset + x) * 4 + 2] + 255 * (1 - lerp));

                            // Splat weights are recomputed from the new height with the same rules
                            // Generate uses.
                            height = maptile.HeightData[y * (terrainRes + 1) + x] / amplitude;

                            float grassBlend = Mathf.Clamp(1 - (height - heightBlendStart[0]) / (heightBlendEnd[0] - heightBlendStart[0]),0f,1f);
                            float dirtBlend = height < heightBlendEnd[0] ? 1 - grassBlend :  Mathf.Clamp(1 - (height - heightBlendStart[1]) / (heightBlendEnd[1] - heightBlendStart[1]), 0f, 1f);
                            float rockBlend = height < heightBlendStart[1] ? 0 : (height < heightBlendEnd[1] ? 1 - dirtBlend : Mathf.Clamp(1 - (height - heightBlendStart[2]) / (heightBlendEnd[2] - heightBlendStart[2]), 0f, 1f));
                            float snowBlend = height < heightBlendStart[2] ? 0 : 1 - rockBlend;
                            splatData[(yNormalOffset + x) * 4] = (byte)(grassBlend * 255d);
                            splatData[(yNormalOffset + x) * 4 + 1] = (byte)(dirtBlend * 255d);
                            splatData[(yNormalOffset + x) * 4 + 2] = (byte)(rockBlend * 255d);
                            splatData[(yNormalOffset + x) * 4 + 3] = (byte)(snowBlend * 255d);

                        }
                    }
                }
            }

        }

        /// <summary>
        /// Raises normal-map alpha toward 255 inside radius W. The weight is the squared-distance
        /// ratio squared, so the reveal stays strong most of the way out: at half the radius lerp
        /// is 0.0625, and alpha 64 becomes about 243. Blending between the current value and 255
        /// means alpha never drops here.
        /// </summary>
        public void AddFogReveal(Vector4 circle)
        {
            double tx, ty;
            tx = (circle.X - terrain.Offset.X) / terrain.Size;
            ty = (circle.Y - terrain.Offset.Y) / terrain.Size;

            int xLow = Math.Max(0, (int)Math.Floor((circle.X - terrain.Offset.X - circle.W) * terrainRes / terrain.Size));
            int xHigh = Math.Min(terrainRes - 1, (int)Math.Ceiling((circle.X - terrain.Offset.X + circle.W) * terrainRes / terrain.Size));
            int yLow = Math.Max(0, (int)Math.Floor((circle.Y - terrain.Offset.Y - circle.W) * terrainRes / terrain.Size));
            int yHigh = Math.Min(terrainRes - 1, (int)Math.Ceiling((circle.Y - terrain.Offset.Y + circle.W) * terrainRes / terrain.Size));

            double distLimit = (circle.W / terrain.Size);
            distLimit *= distLimit;


            for (int x = xLow; x <= xHigh; ++x)
            {
                double xDiff = tx - ((double)x / terrainRes);
                for (int y = yLow; y <= yHigh; ++y)
                {
                    double yDiff = ty - ((double)y / terrainRes);

                    double dist = xDiff * xDiff + yDiff * yDiff;
                    if (dist < distLimit)
                    {
                        var lerp = Mathf.Pow((float)(dist / distLimit), 2f);
                        int yOffset = (terrainRes - 1 - y) * terrainRes;
                        normalData[(yOffset + x) * 4 + 3] = (byte)Math.Min(255, normalData[(yOffset + x) * 4 + 3] * lerp + 255 * (1 - lerp));
                    }
                }
            }
        }

        /// <summary>
        /// Without blended, every texel in the circle is set to fogLevel. With blended, alpha is
        /// pulled toward fogLevel with the AddFogReveal falloff, so the rim keeps most of its
        /// current value.
        /// </summary>
        public void RemoveFogReveal(Vector4 circle, bool blended = false)
        {
            double tx, ty;
            tx = (circle.X - terrain.Offset.X) / terrain.Size;
            ty = (circle.Y - terrain.Offset.Y) / terrain.Size;

            int xLow = Math.Max(0, (int)Math.Floor((circle.X - terrain.Offset.X - circle.W) * terrainRes / terrain.Size));
            int xHigh = Math.Min(terrainRes - 1, (int)Math.Ceiling((circle.X - terrain.Offset.X + circle.W) * terrainRes / terrain.Size));
            int yLow = Math.Max(0, (int)Math.Floor((circle.Y - terrain.Offset.Y - circle.W) * terrainRes / terrain.Size));
            int yHigh = Math.Min(terrainRes - 1, (int)Math.Ceiling((circle.Y - terrain.Offset.Y + circle.W) * terrainRes / terrain.Size));

            double distLimit = (circle.W / terrain.Size);
            distLimit *= distLimit;


            for (int x = xLow; x <= xHigh; ++x)
            {
                double xDiff = tx - ((double)x / terrainRes);
                for (int y = yLow; y <= yHigh; ++y)
                {
                    double yDiff = ty - ((double)y / terrainRes);

                    double dist = xDiff * xDiff + yDiff * yDiff;
                    if (dist < distLimit)
                    {
                        int yOffset = (terrainRes - 1 - y) * terrainRes;

                        if (blended)
                        {
                            var lerp = Mathf.Pow((float)(dist / distLimit), 2f);
                            normalData[(yOffset + x) * 4 + 3] = (byte)Math.Min(255, normalData[(yOffset + x) * 4 + 3] * lerp + fogLevel * (1 - lerp));
                        }
                        else
                        {
                            normalData[(yOffset + x) * 4 + 3] = (byte)fogLevel;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Without refresh, a new tile is allocated. With refresh, the existing height array is
        /// overwritten, and Commit later copies it to the scene tile. The noise seed is reset to
        /// the same value on every call.
        /// </summary>
        public void Generate(bool refresh = false)
        {
           if (!refresh) maptile = new MapTerrainTile(terrainRes + 1)
            {
                Coords = new Vector2Int(0, 0),
                PhysicsMaterials = { Assets.Get<PhysicsMaterial>("/mod/maps/terrain_1").Guid }
            };


            SimplexNoise.Seed = 216;


            // World distance of one 0.0001 UV step, which matches the finite-difference step
            // below.
            float tScale = 0.0001f * terrain.Size;

            // Runs to terrainRes inclusive so all 1025 height samples per side are filled; the
            // texture writes are limited to the first 1024.
            for (int tsy = 0; tsy <= terrainRes; ++tsy)
            {
                // The flipped texture row goes negative when tsy equals terrainRes, but that row
                // is excluded from the texture writes.
                var newSY = (((terrainRes - 1) - tsy) * terrainRes);
                double ny = (double)tsy / terrainRes;
                for (int tsx = 0; tsx <= terrainRes; ++tsx)
                {
                    double nx = (double)tsx / terrainRes;
                    double noise = Noise(nx, ny, frequency, octaves, persistence, exponent);

                    // Finite-difference tangents along X and Y come from the height change over a
                    // 0.0001 step; their cross product is the surface normal.
                    Vector3 normal = new Vector3(tScale, 0, 2 * amplitude * (float)(noise - Noise(nx + 0.0001d, ny, frequency, octaves, persistence, exponent))).Normalize();
                    Vector3 normal2 = new Vector3(0, tScale, 2 * amplitude * (float)(noise - Noise(nx, ny + 0.0001d, frequency, octaves, persistence, exponent))).Normalize();
                    Vector3 totalNorm = normal2.Cross(normal).Normalize();

                    maptile.HeightData[(tsy * (terrainRes + 1)) + tsx] = (float)noise * amplitude;

                    if (tsx < terrainRes && tsy < terrainRes)
                    {
                        // Worked example for noise 0.25: grass clamps to 0, dirt is 1 - 0.05/0.15
                        // ≈ 0.67, rock is in its 0.2..0.35 band and takes the remaining ≈ 0.33,
                        // and snow is 0.
                        float grassBlend = Mathf.Clamp(1f - ((float)noise - heightBlendStart[0]) / (heightBlendEnd[0] - heightBlendStart[0]), 0f, 1f);
                        float dirtBlend = noise < heightBlendEnd[0] ? 1 - grassBlend : Mathf.Clamp(1f - ((float)noise - heightBlendStart[1]) / (heightBlendEnd[1] - heightBlendStart[1]), 0f, 1f);
                        float rockBlend = noise < heightBlendStart[1] ? 0 : (noise < heightBlendEnd[1] ? 1 - dirtBlend : Mathf.Clamp(1f - ((float)noise - heightBlendStart[2]) / (heightBlendEnd[2] - heightBlendStart[2]), 0f, 1f));
                        float snowBlend = noise < heightBlendStart[2] ? 0 : 1 - rockBlend;
                        splatData[(newSY + tsx) * 4] = (byte)(grassBlend * 255d);
                        splatData[(newSY + tsx) * 4 + 1] = (byte)(dirtBlend * 255d);
                        splatData[(newSY + tsx) * 4 + 2] = (byte)(rockBlend * 255d);
                        splatData[(newSY + tsx) * 4 + 3] = (byte)(snowBlend * 255d);

                        // Maps each component from -1..1 to 1..255, with 128 as zero.
                        normalData[(newSY + tsx) * 4] = (byte)(128 + (int)(totalNorm.X * 127));
                        normalData[(newSY + tsx) * 4 + 1] = (byte)(128 + (int)(totalNorm.Y * 127));
                        normalData[(newSY + tsx) * 4 + 2] = (byte)(128 + (int)(totalNorm.Z * 127));
                        // Every texel starts fogged, and only the fog methods change this channel.
                        normalData[(newSY + tsx) * 4 + 3] = (byte)fogLevel;
                    }
                }
            }
        }

        public void Commit()
        {
            // On the first call on any instance, the splat, hex-edge and normal textures are bound
            // to material slots 1, 6 and 0. The edge map is bound as it stands at that moment, so
            // it is null unless a StrategicMapHexGrid was constructed first.
            if (material == null)
            {
                splatMap = Texture.CreateFromData(splatData, terrainRes, terrainRes, true);
                splatMap.Preload();

                normalMap = Texture.CreateFromData(normalData, terrainRes, terrainRes, true);
                normalMap.Preload();

                material = Assets.Get<Material>("/mod/maps/strategic_map/strategic_map");
                material.SetTexture(1, splatMap);
                material.SetTexture(6, StrategicMapHexGrid.edgeMap);
                material.SetTexture(0, normalMap);
            }
            else
            {
                // Later calls keep the same textures and overwrite their contents.
                splatMap.WriteWholeTexture(splatData);
                normalMap.WriteWholeTexture(normalData);
            }

            // A tile without a material has not been installed yet, so it gets the material and
            // replaces every terrain tile.
            if (maptile.PreloadedMaterial == null)
            {
                maptile.PreloadedMaterial = material;
                terrain.Tiles.Clear();
                terrain.Tiles.Add(new Vector2Int(0, 0), maptile);
            }
            else
            {
                // Once installed, the live scene tile takes the new heights and rebuilds its
                // heightmap and normals over its full range.
                var terrainTile = World.Scene.Terrain.GetTile(new Vector2Int(0, 0));
                terrainTile.SetAllHeights(maptile.HeightData);
                terrainTile.EndUpdate(TerrainTileUpdateFlags.Heightmap | TerrainTileUpdateFlags.Normalmap, Vector2Int.Zero, terrainTile.Resolution - 1);
            }
         }

        public Action OnRegenerateTerrainPreCommit;
        public Action OnRegenerateTerrainPostCommit;
    }
}
