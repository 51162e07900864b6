/*
 * Reads and writes a versioned binary map format. The file starts with an uncompressed header
 * holding the magic number, the version and the map name. After it comes a GZip-compressed body
 * with the bounds, props, trails and an optional terrain. The terrain is built from tiles, each
 * carrying vegetation layers with weighted meshes. MapFile.Load stores the file's version in the
 * static LoadedMapVersion before any nested Load runs, and every nested Load reads it to decide
 * which fields exist and how to convert older data. Every Save writes the current layout, so
 * saving a loaded older map upgrades it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using Newtonsoft.Json;
using System.IO;
using System.IO.Compression;


namespace BelroTo.Mod
{
    /// <summary>
    /// One weighted mesh entry of a vegetation layer, with random scale and rotation ranges.
    /// </summary>
    public class MapVegetationMesh
    {
        public int Weight { get; set; }
        public Guid Mesh { get; set; }

        public float MinScaleRandomness { get; set; }
        public float MaxScaleRandomness { get; set; }

        public float MinHorRotationRandomness { get; set; }
        public float MaxHorRotationRandomness { get; set; }

        public float MinVertRotationRandomness { get; set; }
        public float MaxVertRotationRandomness { get; set; }

        /// <summary>
        /// Defaults apply only to entries created in code, because Load overwrites every field.
        /// </summary>
        public MapVegetationMesh()
        {
            this.Weight = 1;
            this.MinScaleRandomness = 0.9f;
            this.MaxScaleRandomness = 1.1f;
            this.MinHorRotationRandomness = -180;
            this.MaxHorRotationRandomness = +180;
            this.MinVertRotationRandomness = -15;
            this.MaxVertRotationRandomness = +15;
        }

        /// <summary>
        /// Reads fields in exactly the order Save writes them: an int weight, a guid, then six
        /// floats. There is no version check, so this record has the same layout in every supported
        /// version.
        /// </summary>
        public void Load(MapBinaryReader stream)
        {
            this.Weight = stream.ReadInt32();
            this.Mesh = stream.ReadGuid();

            this.MinScaleRandomness = stream.ReadFloat();
            this.MaxScaleRandomness = stream.ReadFloat();
            this.MinHorRotationRandomness = stream.ReadFloat();
            this.MaxHorRotationRandomness = stream.ReadFloat();
            this.MinVertRotationRandomness = stream.ReadFloat();
            this.MaxVertRotationRandomness = stream.ReadFloat();
        }

        public void Save(MapBinaryWriter stream)
        {
            stream.WriteInt32(this.Weight);
            stream.WriteGuid(this.Mesh);

            stream.WriteFloat(this.MinScaleRandomness);
            stream.WriteFloat(this.MaxScaleRandomness);
            stream.WriteFloat(this.MinHorRotationRandomness);
            stream.WriteFloat(this.MaxHorRotationRandomness);
            stream.WriteFloat(this.MinVertRotationRandomness);
            stream.WriteFloat(this.MaxVertRotationRandomness);
        }
    }

    public class MapVegetationLayer
    {
        public string Name { get; set; }
        public int Seed { get; set; }

        public Vector2 FadeDistance { get; set; }

        public float MeshesPerSqm { get; set; }
        public int Resolution { get; set; }

        public Guid Material { get; set; }

        public List<MapVegetationMesh> Meshes { get; protected set; }

        /// <summary>
        /// Density is left out of JSON serialization, but ColorData is not.
        /// </summary>
        [JsonIgnore]
        public float[] DensityData { get; set; }

        public uint[] ColorData { get; set; }

        public bool ReuseNormals { get; set; }

        public MapVegetationLayer()
        {
            this.Name = "Layer";
            this.Seed = 0;

            this.FadeDistance = new Vector2(50, 120);
            this.MeshesPerSqm = 1;
            this.Resolution = 1024;

            // Both arrays hold Resolution squared entries. At the default 1024 that is 1,048,576
            // values each, about 4 MB per array.
            this.DensityData = new float[this.Resolution * this.Resolution];
            this.ColorData = new uint[this.Resolution * this.Resolution];

            this.Meshes = new List<MapVegetationMesh>();

            this.ReuseNormals = true;
        }

        /// <summary>
        /// Reads the layer fields, then the meshes, then the resolution and the raw density and
        /// color grids. Older versions lack some fields and keep the constructor defaults for them.
        /// </summary>
        public void Load(MapBinaryReader stream)
        {
            this.Name = stream.ReadString();
            this.Material = stream.ReadGuid();

            this.Seed = stream.ReadInt32();
            this.FadeDistance = stream.ReadFloat2();

            // ReuseNormals is stored only from version 8. Older files keep the default true.
            if (MapFile.LoadedMapVersion >= 8)
            {
                this.ReuseNormals = stream.ReadBool();
            }

            // MeshesPerSqm is stored only from version 9. Older files keep the default 1.
            if (MapFile.LoadedMapVersion >= 9)
            {
                this.MeshesPerSqm = stream.ReadFloat();
            }


            // Cleared so that loading into an existing layer replaces its meshes rather than
            // appending to them.
            this.Meshes.Clear();

            int count = stream.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                MapVegetationMesh mesh = new MapVegetationMesh();
                mesh.Load(stream);

                this.Meshes.Add(mesh);
            }

            // The arrays are reallocated to the stored resolution, replacing the constructor's
            // 1024-sized ones.
            this.Resolution = stream.ReadInt32();
            this.DensityData = new float[this.Resolution * this.Resolution];
            this.ColorData = new uint[this.Resolution * this.Resolution];

            // Density is stored as raw 4-byte floats, Resolution squared of them, and is read
            // before the color grid.
            var rawDensity = stream.ReadBytes(this.DensityData.Length * 4);
            // This allocation is replaced in both branches below. It only gives rawColor the
            // expected length.
            var rawColor = new byte[this.ColorData.Length * 4];
            if (MapFile.LoadedMapVersion >= 12)
            {
                rawColor = stream.ReadBytes(this.ColorData.Length * 4);
            }
            else
            {
                // Files before version 12 have no color grid. Filling every byte with 0xFF makes
                // each uint equal uint.MaxValue.
                rawColor = Enumerable.Repeat(byte.MaxValue, this.ColorData.Length * 4).ToArray();
            }

            // A resolution that is not a power of two is logged. It is trimmed only when one less
            // is a power of two; any other value is kept as read. For example, 1025 becomes 1024,
            // and the first 1024*1024*4 = 4,194,304 bytes of each grid are kept in stored order.
            if(!MathHelper.IsPowerOfTwo(this.Resolution))
            {
                DebugMessage.Error("Resolution of MapVegetationLayer " + this.Name + " has to be power of two! " + this.Resolution);
                
                if(MathHelper.IsPowerOfTwo(this.Resolution - 1))
                {
                    this.Resolution--;

                    DebugMessage.Error("Trimming " + this.Name + " to " + this.Resolution);
                    
                    rawDensity = rawDensity.Take(this.Resolution * this.Resolution * 4).ToArray();
                    rawColor = rawColor.Take(this.Resolution * this.Resolution * 4).ToArray();
                    this.DensityData = new float[this.Resolution * this.Resolution];
                    this.ColorData = new uint[this.Resolution * this.Resolution];
                }
            }

            // Copies the raw bytes straight into the float and uint arrays. Sizes match because
            // both come from the same Resolution.
            Buffer.BlockCopy(rawDensity, 0, this.DensityData, 0, rawDensity.Length);
            Buffer.BlockCopy(rawColor, 0, this.ColorData, 0, rawColor.Length);
        }

        /// <summary>
        /// Always writes ReuseNormals, MeshesPerSqm and the color grid, whatever version the layer
        /// was loaded from.
        /// </summary>
        public void Save(MapBinaryWriter stream)
        {
            stream.WriteString(this.Name);
            stream.WriteGuid(this.Material);

            stream.WriteInt32(this.Seed);
            stream.WriteFloat2(this.FadeDistance);
            stream.WriteBool(this.ReuseNormals);
            stream.WriteFloat(this.MeshesPerSqm);

            stream.WriteInt32(this.Meshes.Count);
            foreach (MapVegetationMesh mesh in this.Meshes)
            {
                mesh.Save(stream);
            }

            stream.WriteInt32(this.Resolution);
            // Reinterprets the float array as bytes, 4 per value, which is the same layout Load
            // copies back.
            byte[] raw = new byte[this.DensityData.Length * 4];
            Buffer.BlockCopy(this.DensityData, 0, raw, 0, raw.Length);
            stream.WriteBytes(raw, raw.Length);
            byte[] rawColor = new byte[this.ColorData.Length * 4];
            Buffer.BlockCopy(this.ColorData, 0, rawColor, 0, rawColor.Length);
            stream.WriteBytes(rawColor, rawColor.Length);
        }
    }

    /// <summary>
    /// One square terrain tile holding height and material samples, physics materials and
    /// vegetation layers.
    /// </summary>
    public class MapTerrainTile
    {
        /// <summary>
        /// Samples per side. The sizing constructor and Load expect a power of two plus one, such
        /// as 1025.
        /// </summary>
        public int Resolution { get; private set; }

        public Vector2Int Coords { get; set; }
        /// <summary>
        /// Not read or written by Load or Save.
        /// </summary>
        public Material PreloadedMaterial { get; set; }
        
        public Guid Material { get; set; }
        public List<Guid> PhysicsMaterials { get; set; }

        public List<MapVegetationLayer> VegetationLayers { get; private set; }

        public float[] HeightData { get; private set; }
        public TerrainMaterial[] MaterialData { get; private set; }

        /// <summary>
        /// Gives a 2x2 placeholder grid. Load replaces both arrays with ones sized to the stored
        /// resolution.
        /// </summary>
        public MapTerrainTile()
        {
            this.Resolution = 2;
            this.HeightData = new float[4];
            this.MaterialData = new TerrainMaterial[4];

            this.PhysicsMaterials = new List<Guid>();

            this.VegetationLayers = new List<MapVegetationLayer>();

            this.PreloadedMaterial = null;
        }

        /// <summary>
        /// A resolution that is not a power of two plus one is only logged; it is still used.
        /// </summary>
        public MapTerrainTile(int resolution)
            : this()
        {
            if (!MathHelper.IsPowerOfTwo(resolution - 1))
                DebugMessage.Error("Resolution of TerrainTile has to be power of two +1! " + resolution);

            this.Resolution = resolution;
            this.HeightData = new float[resolution * resolution];
            this.MaterialData = new TerrainMaterial[resolution * resolution];
        }

        /// <summary>
        /// Reads coords, material, physics materials, vegetation layers, resolution, heights and
        /// per-sample materials. The material format depends on LoadedMapVersion.
        /// </summary>
        public void Load(MapBinaryReader stream)
        {
            this.Coords = stream.ReadInt2();
            this.Material = stream.ReadGuid();

            this.PhysicsMaterials.Clear();

            // From version 13 a counted list is stored. Earlier files hold a single guid, where an
            // empty guid means no physics material.
            if (MapFile.LoadedMapVersion >= 13)
            {
                int count = stream.ReadInt32();
                for (int i = 0; i < count; ++i)
                {
                    this.PhysicsMaterials.Add(stream.ReadGuid());
                }
            }
            else
            {
                Guid mat = stream.ReadGuid();
                if (mat != Guid.Empty)
                {
                    this.PhysicsMaterials.Add(mat);
                }
            }

            this.VegetationLayers.Clear();

            int nLayers = stream.ReadInt32();
            for (int i = 0; i < nLayers; ++i)
            {
                MapVegetationLayer layer = new MapVegetationLayer();
                layer.Load(stream);

                this.VegetationLayers.Add(layer);
            }

            // Resolution is read after the vegetation layers. A bad value is only logged before
            // the grids are allocated.
            this.Resolution = stream.ReadInt32();
            if (!MathHelper.IsPowerOfTwo(this.Resolution - 1))
                DebugMessage.Error("Resolution of TerrainTile has to be power of two +1! " + this.Resolution);

            this.HeightData = new float[this.Resolution * this.Resolution];
            
            this.MaterialData = new TerrainMaterial[this.Resolution * this.Resolution];

            {
                // Heights are raw floats, Resolution squared of them.
                var bytes = stream.ReadBytes(this.HeightData.Length * sizeof(float));
                Buffer.BlockCopy(bytes, 0, this.HeightData, 0, bytes.Length);
            }

            // Version 15 and later store three bytes per sample: two indices and a strength.
            if (MapFile.LoadedMapVersion >= 15) //multilayer terrain
            {
                for (int i = 0; i < MaterialData.Length; ++i)
                {
                    TerrainMaterial material = new TerrainMaterial();
                    material.Index0 = stream.ReadUInt8();
                    material.Index1 = stream.ReadUInt8();
                    material.Strength = stream.ReadUInt8();

                    this.MaterialData[i] = material;
                    
                }
            }
            else if (MapFile.LoadedMapVersion >= 13) //multilayer terrain but one byte per entry
            {
                // Versions 13 and 14 store one byte per sample. It is used as both indices with
                // zero strength.
                byte[] raw = stream.ReadBytes(this.MaterialData.Length);

                this.MaterialData = raw.Select(t => new TerrainMaterial()
                {
                    Index0 = t,
                    Index1 = t,
                    Strength = 0
                }).ToArray();

                // Flips the grid vertically by swapping row j with row Resolution-1-j. With
                // Resolution 5, rows 0 and 4 swap and rows 1 and 3 swap; the loop stops at j < 2,
                // so middle row 2 stays in place.
                for (int j = 0; j < Resolution / 2; ++j)
                {
                    int yOther = Resolution - 1 - j;
                    for (int i = 0; i < Resolution; ++i)
                    {
                        int indThis = i + j * Resolution;
                        int indOther = i + yOther * Resolution;
                        TerrainMaterial tmp = MaterialData[indThis];
                        MaterialData[indThis] = MaterialData[indOther];
                        MaterialData[indOther] = tmp;
                    }
                }
            }
            else
            {
                // Before version 13 there is no material data, so every sample gets a default
                // TerrainMaterial.
                this.MaterialData = Enumerable.Repeat(new TerrainMaterial(), this.MaterialData.Length).ToArray();
            }
        }

        /// <summary>
        /// Writes the current layout: a counted physics material list and three bytes per material
        /// sample.
        /// </summary>
        public void Save(MapBinaryWriter stream)
        {
            stream.WriteInt2(this.Coords);

            stream.WriteGuid(this.Material);

            stream.WriteInt32(this.PhysicsMaterials.Count);
            foreach (Guid physMat in this.PhysicsMaterials)
            {
                stream.WriteGuid(physMat);
            }

            stream.WriteInt32(this.VegetationLayers.Count);
            foreach (MapVegetationLayer layer in this.VegetationLayers)
            {
                layer.Save(stream);
            }

            stream.WriteInt32(this.Resolution);

            byte[] raw = new byte[this.HeightData.Length * sizeof(float)];
            Buffer.BlockCopy(this.HeightData, 0, raw, 0, raw.Length);
            stream.WriteBytes(raw, raw.Length);

            for (int i = 0; i < MaterialData.Length; ++i)
            {
                var data = MaterialData[i];
                stream.WriteUInt8(data.Index0);
                stream.WriteUInt8(data.Index1);
                stream.WriteUInt8(data.Strength);
            }
        }
    }

    /// <summary>
    /// A grid of terrain tiles keyed by their integer coords, with a world size and an offset.
    /// </summary>
    public class MapTerrain
    {
        /// <summary>
        /// Not serialized. Load derives it from the largest tile coords.
        /// </summary>
        public Vector2Int TileCount { get; set; }

        public float Size { get; set; }

        public Vector2 Offset { get; set; }

        public Dictionary<Vector2Int, MapTerrainTile> Tiles { get; private set; }

        public MapTerrain()
        {
            this.Size = 100;
            this.Offset = Vector2.Zero;

            this.Tiles = new Dictionary<Vector2Int, MapTerrainTile>();
        }

        /// <summary>
        /// Reads size and offset, then each tile. Old density values are rescaled once all tiles
        /// are present.
        /// </summary>
        public void Load(MapBinaryReader stream)
        {
            this.Size = stream.ReadFloat();
            this.Offset = stream.ReadFloat2();

            this.Tiles.Clear();
            Vector2Int newTileCount = new Vector2Int(0, 0);

            int nTiles = stream.ReadInt32();
            for (int i = 0; i < nTiles; ++i)
            {
                MapTerrainTile tile = new MapTerrainTile();
                tile.Load(stream);
                // Two tiles with the same coords make the load fail.
                if (this.Tiles.ContainsKey(tile.Coords))
                    throw new Exception();

                // The count is the largest coordinate plus one on each axis. Tiles at (0,0) and
                // (2,1) give (3,2), even though only two tiles exist.
                newTileCount.X = Math.Max(newTileCount.X, tile.Coords.X + 1);
                newTileCount.Y = Math.Max(newTileCount.Y, tile.Coords.Y + 1);

                this.Tiles.Add(tile.Coords, tile);
            }

            this.TileCount = newTileCount;

            // Before version 8, density was stored per cell, so it is divided by one cell's area
            // to get a per-square-unit value. With Size 100 and Resolution 1024, a cell is
            // 0.09765625 wide with an area of about 0.0095367, so a stored 1 becomes about 104.86.
            if (MapFile.LoadedMapVersion < 8)
            {
                foreach (var tilePair in this.Tiles)
                {
                    foreach (var layer in tilePair.Value.VegetationLayers)
                    {
                        float area = Size / layer.Resolution;
                        area = area * area;
                        for (int i = 0; i < layer.DensityData.Length; ++i)
                        {
                            layer.DensityData[i] = layer.DensityData[i] / area;
                        }
                    }
                }
            }
        }

        public void Save(MapBinaryWriter stream)
        {
            stream.WriteFloat(this.Size);
            stream.WriteFloat2(this.Offset);

            stream.WriteInt32(this.Tiles.Count);
            // Tiles are written sorted by X, then Y, so output order is stable. Load does not
            // depend on this order because it keys tiles by coords.
            foreach (MapTerrainTile tile in this.Tiles.Values.OrderBy(t => t.Coords.X).ThenBy(t => t.Coords.Y))
            {
                tile.Save(stream);
            }
        }
    }

    /// <summary>
    /// Holds string metadata for a prop. The constants are key names for sound data.
    /// </summary>
    public class PropMetaData
    {
        //Sound specific metadata
        public const string SOUND_EMITTER = "S_EMIT";
        public const string SOUND_PARAMETER = "S_PARAM";
        public const string SOUND_NAME = "S_NAME";

        /// <summary>
        /// Initialized at declaration, so a new instance always has an empty dictionary.
        /// </summary>
        public Dictionary<string, string> Metadata = new Dictionary<string, string>();

        public PropMetaData()
        { }
    }

    /// <summary>
    /// The top-level map: name, bounds, props, trails and an optional terrain, loaded from or saved
    /// to a file path.
    /// </summary>
    public class MapFile
    {
        /// <summary>
        /// The first uint of a valid file must equal this value.
        /// </summary>
        public static readonly uint MAP_MAGIC = 0x46584D50;
        public static readonly uint MAP_VERSION = 17;

        /// <summary>
        /// Static and shared by every MapFile. It keeps the last loaded version until the next Load
        /// or LoadBlank, and nested Load methods read it.
        /// </summary>
        public static uint LoadedMapVersion = MAP_VERSION;

        public string Name { get; set; }
        public Vector3 Min { get; set; }
        public Vector3 Max { get; set; }

        public List<MapProp> Props { get; private set; }
        public List<MapTrail> Trails { get; private set; }

        public MapTerrain Terrain { get; set; }

        public MapFile()
        {
            this.Name = "Map";
            this.Min = Vector3.Zero;
            this.Max = Vector3.Zero;

            this.Props = new List<MapProp>();
            this.Trails = new List<MapTrail>();
        }

        /// <summary>
        /// Reads the plain header first, then decompresses the rest of the file into memory and
        /// parses the body from it.
        /// </summary>
        public void Load(string path, bool hideMessages = false)
        {
            using (FileStream fileStream = File.OpenRead(path))
            {
                // ownsStream false keeps fileStream open after this reader is disposed, so the
                // GZip stream can continue from the same position.
                using (MapBinaryReader stream = new MapBinaryReader(fileStream, ownsStream: false))
                {
                    // Header + Version have to stay
                    uint magic = stream.ReadUInt32();
                    if (magic != MAP_MAGIC)
                    {
                        // A wrong magic value fails before the version is read.
                        throw new NotSupportedException();
                    }

                    // Must be set here, before any nested Load, because those methods branch on
                    // it.
                    LoadedMapVersion = stream.ReadUInt32();

                    // hideMessages suppresses both this log line and the trail message below.
                    if (LoadedMapVersion != MAP_VERSION && !hideMessages)
                    {
                        Engine.Log(LogType.Info, "Converting Map from " + LoadedMapVersion + " to " + MAP_VERSION);
                    }

                    this.Name = stream.ReadString();
                }

                // The whole body is decompressed in 1024-byte chunks into a MemoryStream, then
                // rewound and parsed.
                MemoryStream uncompressed = new MemoryStream();
                using (GZipStream gzip = new GZipStream(fileStream, CompressionMode.Decompress))
                {
                    byte[] buffer = new byte[1024];
                    int count;
                    while ((count = gzip.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        uncompressed.Write(buffer, 0, count);
                    }
                }

                uncompressed.Seek(0, SeekOrigin.Begin);

                using (MapBinaryReader stream = new MapBinaryReader(uncompressed, ownsStream: false))
                {
                    this.Min = stream.ReadFloat3();
                    this.Max = stream.ReadFloat3();

                    this.Props.Clear();
                    int count = stream.ReadInt32();
                    for (int i = 0; i < count; ++i)
                    {
                        MapProp prop = new MapProp();
                        // The flag passed to props is true for version 17 and later.
                        prop.Load(stream, LoadedMapVersion >= 17);


                        this.Props.Add(prop);
                    }

                    this.Trails.Clear();
                    // Trails exist only from version 10. Older files leave the list empty.
                    if (LoadedMapVersion >= 10)
                    {
                        int trailCount = stream.ReadInt32();
                        for (int i = 0; i < trailCount; ++i)
                        {
                            MapTrail trail = new MapTrail();
                            trail.Load(stream,LoadedMapVersion >= 16);
                            Trails.Add(trail);
                        }
                        if(!hideMessages)Game.Message($"loaded trails, {trailCount}, check {Trails.Count}");
                    }

                    this.Terrain = null;
                    // A bool flag precedes the terrain. When it is false, Terrain stays null.
                    if (stream.ReadBool())
                    {
                        this.Terrain = new MapTerrain();
                        this.Terrain.Load(stream);
                    }
                    // Files before version 14 end with two guids, which are read and discarded.
                    if (LoadedMapVersion < 14)
                    {
                        stream.ReadGuid();
                        stream.ReadGuid();
                    }
                }
            }
        }

        /// <summary>
        /// Sets up an in-memory map with one flat tile and no file access. Props and trails are not
        /// touched.
        /// </summary>
        public void LoadBlank()
        {
            // Resets the shared version so later code treats this map as current.
            LoadedMapVersion = MAP_VERSION;

            this.Name = "Blank";
            this.Min = new Vector3(-500, -500, 0);
            this.Max = new Vector3(500, 500, 0);

            this.Terrain = new MapTerrain();
            this.Terrain.Size = 1000;
            this.Terrain.TileCount = new Vector2Int(1, 1);
            // The offset of -500 and size of 1000 center the single tile on the origin, matching
            // Min and Max.
            this.Terrain.Offset = new Vector2(-500, -500);

            // 1025 is a power of two plus one, as the tile expects.
            MapTerrainTile tile = new MapTerrainTile(resolution: 1025);
            tile.Coords = new Vector2Int(0, 0);
            tile.Material = Assets.Get<Material>("/mod/maps/ttr/ttr").Guid;
            tile.PhysicsMaterials.Add(Assets.Get<PhysicsMaterial>("/mod/maps/terrain_1").Guid);


            // Fills all 1025*1025 = 1,050,625 height samples with 1.0.
            Enumerable.Repeat(1.0f, 1025 * 1025).ToArray().CopyTo(tile.HeightData, 0);

            this.Terrain.Tiles.Clear();
            this.Terrain.Tiles.Add(new Vector2Int(0, 0), tile);
        }

        /// <summary>
        /// Creates the parent directory if needed, writes the plain header, then writes the
        /// gzip-compressed body after it.
        /// </summary>
        public void Save(string path)
        {
            if (!Directory.Exists(new FileInfo(path).Directory.FullName))
                Directory.CreateDirectory(new FileInfo(path).Directory.FullName);

            using (FileStream fileStream = File.Create(path))
            {
                // The header is written uncompressed through its own writer, which leaves
                // fileStream open for the body.
                using (MapBinaryWriter stream = new MapBinaryWriter(fileStream, ownsStream: false))
                {
                    stream.WriteUInt32(MAP_MAGIC);
                    stream.WriteUInt32(MAP_VERSION);

                    stream.WriteString(this.Name);
                }

                using (MemoryStream uncompressed = new MemoryStream())
                {
                    // The body is fully built in memory before compression, so the order here must
                    // match Load's reading order.
                    using (MapBinaryWriter stream = new MapBinaryWriter(uncompressed, ownsStream: false))
                    {
                        stream.WriteFloat3(this.Min);
                        stream.WriteFloat3(this.Max);

                        stream.WriteInt32(this.Props.Count);
                        foreach (MapProp prop in this.Props)
                        {
                            prop.Save(stream);
                        }

                        stream.WriteInt32(Trails.Count);
                        foreach (MapTrail trail in this.Trails)
                        {
                            trail.Save(stream);
                        }

                        // A bool flag before the terrain mirrors the check in Load.
                        if (this.Terrain != null)
                        {
                            stream.WriteBool(true);
                            this.Terrain.Save(stream);
                        }
                        else
                        {
                            stream.WriteBool(false);
                        }
                    }

                    // Disposing the GZip stream finishes the compressed data after the header
                    // bytes already written to the file.
                    using (GZipStream gzip = new GZipStream(fileStream, CompressionMode.Compress))
                    {
                        byte[] data = uncompressed.ToArray();
                        gzip.Write(data, 0, data.Length);
                    }
                }
            }
        }
    }
}
