/*
 * Wraps one tile of a terrain held by the host runtime. The public constructor validates its
 * arrays, turns the physics materials into handles and asks the host to build the tile. Height and
 * material accessors then read or write single samples by integer coordinate, and EndUpdate passes
 * flags and a coordinate rectangle to the host. Coords and Resolution are read back from the host
 * on each access.
 */
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
    public class TerrainTile : ScriptingObject
    {
        /*
         * 
         * Internal Calls
         * 
         */
        #region INTERNAL_CALLS
        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern System.IntPtr INTL_Create(object obj, System.IntPtr terrainPtr, ref Vector2Int coord, int resolution, System.IntPtr materialPtr, System.IntPtr[] physicsMaterialPtrs, float[] heightData, TerrainMaterial[] materialData);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_Remove(System.IntPtr ptr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern Vector2Int INTL_GetCoords(System.IntPtr ptr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern int INTL_GetResolution(System.IntPtr ptr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern float INTL_GetHeight(System.IntPtr ptr, ref Vector2Int coord);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_SetHeight(System.IntPtr ptr, ref Vector2Int coord, float height);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_SetAllHeights(System.IntPtr ptr, float[] heightData);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern TerrainMaterial INTL_GetMaterial(System.IntPtr ptr, ref Vector2Int coord);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_SetMaterial(System.IntPtr ptr, ref Vector2Int coord, ref TerrainMaterial material);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern PhysicsObjectInteractions INTL_GetPhysicsInteractions(System.IntPtr ptr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_SetPhysicsInteractions(System.IntPtr ptr, ref PhysicsObjectInteractions value);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_EndUpdate(System.IntPtr ptr, TerrainTileUpdateFlags flags, ref Vector2Int lowerLeftCoord, ref Vector2Int upperRightCoord);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_Preload(System.IntPtr ptr);
        #endregion

        /// <summary>
        /// The base gets a zero handle because the tile exists on the host only once INTL_Create
        /// returns; SetPtr attaches the real handle as the last step, after every check has passed.
        /// </summary>
        public TerrainTile(Terrain terrain, Vector2Int coord, int resolution, Material material, PhysicsMaterial[] physicsMaterials, float[] heightData = null, TerrainMaterial[] materialData = null) : base(System.IntPtr.Zero)
        {
            // Height and material data are optional, but when given each needs one entry per
            // sample of a square grid: resolution 65 needs 65 * 65 = 4225 entries.
            if ((heightData != null) && heightData.Length != resolution * resolution)
            {
                throw new System.ArgumentException("height data count must be resolution * resolution", "heightData");
            }

            if ((materialData != null) && materialData.Length != resolution * resolution)
            {
                throw new System.ArgumentException("material data count must be resolution * resolution", "materialData");
            }

            // At most 128 physics materials are accepted; 128 passes, 129 throws before any handle
            // is taken.
            if (physicsMaterials.Length > 128)
            {
                throw new System.ArgumentException("cannot use more than 128 physics materials", "physicsMaterials");
            }

            // The host receives raw handles, so each PhysicsMaterial is converted in the same
            // order through GetPtrOrThrow, while the render material goes through GetPtrOrNull.
            var ptrArray = new System.IntPtr[physicsMaterials.Length];
            for (var i = 0; i < physicsMaterials.Length; i++)
            {
                ptrArray[i] = physicsMaterials[i].GetPtrOrThrow();
            }

            // The managed object itself is passed along with the handles; heightData and
            // materialData may still be null at this point.
            SetPtr(INTL_Create(this, terrain.GetPtrOrThrow(), ref coord, resolution, material.GetPtrOrNull(), ptrArray, heightData, materialData));
        }

        internal TerrainTile(System.IntPtr ptr) : base(ptr) { }

        internal override System.IntPtr Create()
        {
            throw new System.NotSupportedException();
        }

        public void RemoveTile()
        {
            INTL_Remove(Ptr);
        }

        /// <summary>
        /// No bounds check against Resolution is made here before the host is called.
        /// </summary>
        public float GetHeight(Vector2Int coord)
        {
            return INTL_GetHeight(Ptr, ref coord);
        }

        public void SetHeight(Vector2Int coord, float height)
        {
            INTL_SetHeight(Ptr, ref coord, height);
        }

        /// <summary>
        /// Unlike the constructor, this does not check that heightData has Resolution * Resolution
        /// entries before handing it to the host.
        /// </summary>
        public void SetAllHeights(float[] heightData)
        {
            INTL_SetAllHeights(Ptr, heightData);
        }

        public TerrainMaterial GetMaterial(Vector2Int coord)
        {
            return INTL_GetMaterial(Ptr, ref coord);
        }

        public void SetMaterial(Vector2Int coord, TerrainMaterial material)
        {
            INTL_SetMaterial(Ptr, ref coord, ref material);
        }

        /// <summary>
        /// The rectangle is given by two corner coordinates, and the whole-tile overload passes
        /// Resolution - 1 as the upper corner, so both corners are treated as inclusive.
        /// </summary>
        public void EndUpdate(TerrainTileUpdateFlags flags, Vector2Int lowerLeftCoord, Vector2Int upperRightCoord)
        {
            INTL_EndUpdate(Ptr, flags, ref lowerLeftCoord, ref upperRightCoord);
        }

        /// <summary>
        /// Commits the whole tile: coordinates 0 to Resolution - 1 on both axes.
        /// </summary>
        public void EndUpdate(TerrainTileUpdateFlags flags)
        {
            // Resolution is fetched from the host at call time, so a tile of resolution 65 commits
            // (0,0) to (64,64).
            EndUpdate(flags, Vector2Int.Zero, new Vector2Int(Resolution - 1));
        }

        public void Preload()
        {
            INTL_Preload(Ptr);
        }

        /// <summary>
        /// Coords and Resolution are read from the host on every access, not cached here.
        /// </summary>
        public Vector2Int Coords => INTL_GetCoords(Ptr);

        public int Resolution => INTL_GetResolution(Ptr);

        public PhysicsObjectInteractions PhysicsInteractions
        {
            get
            {
                return INTL_GetPhysicsInteractions(Ptr);
            }
            set
            {
                INTL_SetPhysicsInteractions(Ptr, ref value);
            }
        }
    }
}
