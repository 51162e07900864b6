/*
 * Exposes a native terrain grid for reading: its offset, tile counts per axis, tile size,
 * per-coordinate tile queries and a preload request. Each is forwarded to an internal-call
 * function with the Ptr handle.
 */
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals {

    public class Terrain : ScriptingObject {
        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static Vector2 INTL_GetOffset(System.IntPtr ptr);
        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static Vector2Int INTL_GetNumTiles(System.IntPtr ptr);
        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static float INTL_GetTileSize(System.IntPtr ptr);
        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static bool INTL_HasTile(System.IntPtr ptr, ref Vector2Int coord);
        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static TerrainTile INTL_GetTile(System.IntPtr ptr, ref Vector2Int coord);
        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static void INTL_Preload(System.IntPtr ptr);

        internal Terrain(System.IntPtr ptr) : base(ptr) { }

        /// <summary>
        /// Throwing here stops managed code from creating its own terrain, so the internal handle
        /// constructor is the only way to get an instance.
        /// </summary>
        internal override System.IntPtr Create() => throw new System.NotSupportedException();

        /// <summary>
        /// coord is passed by ref, but it is a by-value parameter and so a local copy: any change
        /// native code makes to it never reaches the caller.
        /// </summary>
        public bool HasTile(Vector2Int coord) {
            return INTL_HasTile(Ptr, ref coord);
        }

        public TerrainTile GetTile(Vector2Int coord) {
            return INTL_GetTile(Ptr, ref coord);
        }

        public void Preload() {
            INTL_Preload(Ptr);
        }

        public Vector2 Offset { get { return INTL_GetOffset(Ptr); } }
        public Vector2Int NumTiles { get { return INTL_GetNumTiles(Ptr); } }
        public float TileSize { get { return INTL_GetTileSize(Ptr); } }
    }

}
