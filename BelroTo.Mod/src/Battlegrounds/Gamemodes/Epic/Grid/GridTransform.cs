/*
 * Stores a position and rotation tied to one tile of one grid in GridHelper.Grids, with a global
 * origin and a view relative to the tile center. Grid and tile are resolved through
 * GridHelper.Grids on every access, so GridHelper.Initialize must have run first. PutNetmsg and
 * GetFromNetmsg write and read the local origin and rotation as fixed-bit integers in the same
 * order: x, y, z, then w, x, y, z when the grid has rotation bits. Sender and receiver must pass
 * tiles whose grid has the same bit counts.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid
{
    struct GridTransform
    {
        private Vector3 _origin;
        public Quaternion Rotation;
        public sbyte GridId;
        public short TileId;

        public AbstractGrid Grid { get => GridHelper.Grids[GridId]; }

        public AbstractGridTile Tile { get => GridHelper.Grids[GridId].TileById(TileId); }
        public T GetTile<T>() where T : AbstractGridTile => GridHelper.Grids[GridId].TileById(TileId) as T;
        public T GetGrid<T>() where T : AbstractGrid => GridHelper.Grids[GridId] as T;

        /// <summary>
        /// Setting adds TileCenter, so GridId and TileId must already be set. Example: with tile
        /// center (150,250,0), a global origin of (170,240,5) reads back as local (20,-10,5).
        /// </summary>
        public Vector3 LocalOrigin { get => _origin - Tile.TileCenter; set => _origin = value + Tile.TileCenter; }
        public Vector3 GlobalOrigin { get => _origin; set => _origin = value; }

        public override string ToString()
        {
            return GlobalOrigin.ToString();
        }

        public GridTransform(AbstractGridTile tile)
        {
            _origin = new Vector3();
            // W = 1 with zero X, Y and Z is the identity rotation, so a transform built without a
            // rotation faces the default way.
            Rotation = new Quaternion { W = 1 };
            TileId = tile.TileId;
            GridId = tile.GetGrid().Id;
        }

        public GridTransform(sbyte gridId, short tileId)
        {
            _origin = new Vector3();
            Rotation = new Quaternion { W = 1 };
            GridId = gridId;
            TileId = tileId;
        }
        
        public GridTransform(Transform pos, AbstractGridTile tile)
        {
            _origin = pos.Translation;
            Rotation = pos.Rotation;
            GridId = tile.GetGrid().Id;
            TileId = tile.TileId;
        }
        public GridTransform(Vector3 origin, Quaternion rotation, AbstractGridTile tile)
        {
            _origin = origin;
            Rotation = rotation;
            GridId = tile.GetGrid().Id;
            TileId = tile.TileId;
        }

        public GridTransform(Transform pos, sbyte gridId, short tileId)
        {
            _origin = pos.Translation;
            Rotation = pos.Rotation;
            GridId = gridId;
            TileId = tileId;
        }
        public GridTransform(Vector3 origin, Quaternion rotation, sbyte gridId, short tileId)
        {
            _origin = origin;
            Rotation = rotation;
            GridId = gridId;
            TileId = tileId;
        }

        public GridTransform(Transform pos, sbyte gridId)
        {
            GridId = gridId;
            var grid = GridHelper.Grids[gridId];
            // Picks the tile whose 100-unit coordinates contain pos on the given grid.
            TileId = grid.TileByCoord(GridHelper.GetCoordinates(pos)).TileId;
            _origin = pos.Translation;
            Rotation = pos.Rotation;
        }

        public Transform GetLocalTransform()
        {
            return TransformHelper.CleanPosition(new Transform(Rotation, LocalOrigin));
        }
        public Transform GetGlobalTransform()
        {
            return TransformHelper.CleanPosition(new Transform(Rotation, _origin));
        }

        /// <summary>
        /// The tile argument only supplies the bit counts; LocalOrigin is taken from the
        /// transform's own tile. X and Y are encoded in -50..50, half a 100-unit tile around its
        /// center, and Z in -100..100.
        /// </summary>
        public static void PutNetmsg(GridTransform transform, Message message, AbstractGridTile tile)
        {
            var posBits = tile.GetGrid().BitsTransformPosition;
            var rotBits = tile.GetGrid().BitsTransformRotation;
            var size = 100f;

            message.PutInt((int)(MathHelper.FloatToBitsPercentage(transform.LocalOrigin.X, posBits, -size / 2, size / 2)), posBits);
            message.PutInt((int)(MathHelper.FloatToBitsPercentage(transform.LocalOrigin.Y, posBits, -size / 2, size / 2)), posBits);
            message.PutInt((int)(MathHelper.FloatToBitsPercentage(transform.LocalOrigin.Z, posBits, -size, size)), posBits);
            if (rotBits > 0)
            {
                message.PutInt((int)(MathHelper.FloatToBitsPercentage(transform.Rotation.W, rotBits, -1, 1)), rotBits);
                message.PutInt((int)(MathHelper.FloatToBitsPercentage(transform.Rotation.X, rotBits, -1, 1)), rotBits);
                message.PutInt((int)(MathHelper.FloatToBitsPercentage(transform.Rotation.Y, rotBits, -1, 1)), rotBits);
                message.PutInt((int)(MathHelper.FloatToBitsPercentage(transform.Rotation.Z, rotBits, -1, 1)), rotBits);
            }
        }

        /// <summary>
        /// A new transform on the given tile receives the values, so the tile must be the one the
        /// sender's transform was on.
        /// </summary>
        public static GridTransform GetFromNetmsg(Message message, AbstractGridTile tile)
        {
            GridTransform pos = new GridTransform(tile);

            var posBits = tile.GetGrid().BitsTransformPosition;
            var rotBits = tile.GetGrid().BitsTransformRotation;
            var size = 100f;

            float x = MathHelper.FloatFromBitsPercentage((uint)message.TakeInt(posBits), posBits, -size / 2, size / 2);
            float y = MathHelper.FloatFromBitsPercentage((uint)message.TakeInt(posBits), posBits, -size / 2, size / 2);
            float z = MathHelper.FloatFromBitsPercentage((uint)message.TakeInt(posBits), posBits, -size, size);

            pos.LocalOrigin = new Vector3(x, y, z);
            // With zero rotation bits, nothing is read and the identity rotation from the
            // constructor stays.
            if (rotBits > 0)
            {
                float w = MathHelper.FloatFromBitsPercentage((uint)message.TakeInt(rotBits), rotBits, -1, 1);
                x = MathHelper.FloatFromBitsPercentage((uint)message.TakeInt(rotBits), rotBits, -1, 1);
                y = MathHelper.FloatFromBitsPercentage((uint)message.TakeInt(rotBits), rotBits, -1, 1);
                z = MathHelper.FloatFromBitsPercentage((uint)message.TakeInt(rotBits), rotBits, -1, 1);

                // W is read first from the message but is the last argument of the Quaternion
                // constructor.
                pos.Rotation = new Quaternion(x, y, z, w);
            }

            return pos;
        }
    }
}
