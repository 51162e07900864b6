/*
 * Wraps a render view held by the host runtime. Setters push camera, lighting, fog, haze, depth of
 * field, color grading and wind settings to the host, and Render sends a single mesh draw. For
 * many instances, CreateBatch validates parallel arrays and packs them once into a
 * MeshRenderBatch, and RenderBatches later unwraps any number of such batches into one host call.
 * Project and Unproject convert positions through the host, and the filter and level-of-detail
 * properties read and write host state on every access.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
    public class View : ScriptingObject
    {
        /*
         * 
         * Internal Calls
         * 
         */
#region INTERNAL_CALLS
        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern Vector3 INTL_Project(System.IntPtr ptr, ref Vector3 position);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern Transform INTL_Unproject(System.IntPtr ptr, ref Vector2 position);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern ViewFilterFlags INTL_GetFilterFlags(System.IntPtr ptr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_SetFilterFlags(System.IntPtr ptr, ViewFilterFlags value);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_SetCamera(System.IntPtr ptr, ref Transform transform, float aperture, float near, float far);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_SetSunLighting(System.IntPtr ptr, ref Vector4 color, ref Vector3 direction, System.IntPtr cloudShadowsTexturePtr, ref Vector4 cloudShadowsParams);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_SetAmbientLighting(System.IntPtr ptr, ref Vector4 tint, System.IntPtr environmentTexturePtr, System.IntPtr environmentTexture2Ptr, System.IntPtr irradianceTexturePtr, System.IntPtr irradianceTexture2Ptr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_SetFog(System.IntPtr ptr, float density, ref Vector4 color, float height, float heightFalloff);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_SetHaze(System.IntPtr ptr, float density, ref Vector4 groundColor, ref Vector4 skyColor, float colorFalloff);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_SetDepthOfField(System.IntPtr ptr, ref Vector4 planes, float circleOfConfusion);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_SetColorGrading(System.IntPtr ptr, ref Vector4 params1, ref Vector4 params2, ref Vector4 params3);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_SetWind(System.IntPtr ptr, ref Vector2 value);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern float INTL_GetObjectLodMultiplier(System.IntPtr ptr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_SetObjectLodMultiplier(System.IntPtr ptr, float value);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern float INTL_GetTerrainLodMultiplier(System.IntPtr ptr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_SetTerrainLodMultiplier(System.IntPtr ptr, float value);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_RenderMesh(System.IntPtr ptr, System.IntPtr meshPtr, System.IntPtr materialPtr, ref Transform transform, uint tint, System.IntPtr animatorPtr, ref Vector4 data, int numIndices);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_RenderMeshBatches(System.IntPtr ptr, MeshRenderBatchData[] batches);
#endregion

        public View() { }

        internal View(System.IntPtr ptr) : base(ptr) { }

        /// <summary>
        /// Create throws, so a view cannot be built by that route.
        /// </summary>
        internal override System.IntPtr Create()
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Each of these properties forwards straight to the host on every get and set; nothing is
        /// cached here.
        /// </summary>
        public ViewFilterFlags FilterFlags { get => INTL_GetFilterFlags(Ptr); set => INTL_SetFilterFlags(Ptr, value); }

        public float ObjectLodMultiplier { get => INTL_GetObjectLodMultiplier(Ptr); set => INTL_SetObjectLodMultiplier(Ptr, value); }

        public float TerrainLodMultiplier { get => INTL_GetTerrainLodMultiplier(Ptr); set => INTL_SetTerrainLodMultiplier(Ptr, value); }

        public Vector3 Project(Vector3 position)
        {
            return INTL_Project(Ptr, ref position);
        }

        public Transform Unproject(Vector2 position)
        {
            return INTL_Unproject(Ptr, ref position);
        }

        public void SetCamera(Transform transform, float aperture, float near, float far)
        {
            INTL_SetCamera(Ptr, ref transform, aperture, near, far);
        }

        public void SetSunLighting(Vector4 color, Vector3 direction, Texture cloudShadowsTexture = null, Vector4 cloudShadowsParams = default)
        {
            // The cloud texture and its parameters are optional; when omitted, the texture is null
            // and the parameters are a zero vector, and the texture goes through GetPtrOrNull
            // rather than GetPtrOrThrow.
            INTL_SetSunLighting(Ptr, ref color, ref direction, cloudShadowsTexture.GetPtrOrNull(), ref cloudShadowsParams);
        }

        public void SetAmbientLighting(Vector4 tint, Texture environmentTexture, Texture environmentTexture2, Texture irradianceTexture, Texture irradianceTexture2)
        {
            // All four textures go through GetPtrOrNull, the same call used for the optional cloud
            // texture, while Render uses GetPtrOrThrow for mesh and material.
            INTL_SetAmbientLighting(Ptr, ref tint, environmentTexture.GetPtrOrNull(), environmentTexture2.GetPtrOrNull(), irradianceTexture.GetPtrOrNull(), irradianceTexture2.GetPtrOrNull());
        }

        public void SetFog(float density, Vector4 color, float height, float heightFalloff)
        {
            INTL_SetFog(Ptr, density, ref color, height, heightFalloff);
        }

        public void SetHaze(float density, Vector4 groundColor, Vector4 skyColor, float colorFalloff)
        {
            INTL_SetHaze(Ptr, density, ref groundColor, ref skyColor, colorFalloff);
        }

        public void SetDepthOfField(Vector4 planes, float circleOfConfusion)
        {
            INTL_SetDepthOfField(Ptr, ref planes, circleOfConfusion);
        }

        public void SetColorGrading(Vector4 params1, Vector4 params2, Vector4 params3)
        {
            INTL_SetColorGrading(Ptr, ref params1, ref params2, ref params3);
        }

        public void SetWind(Vector2 value)
        {
            INTL_SetWind(Ptr, ref value);
        }

        public void Render(Mesh mesh, Material material, Transform transform, uint tint, Animator animator = null, Vector4 data = default, int numIndices = 0)
        {
            // With the defaults, no animator, a zero data vector and numIndices 0 are forwarded
            // unchanged; mesh and material go through GetPtrOrThrow and the animator through
            // GetPtrOrNull.
            INTL_RenderMesh(Ptr, mesh.GetPtrOrThrow(), material.GetPtrOrThrow(), ref transform, tint, animator.GetPtrOrNull(), ref data, numIndices);
        }

        public MeshRenderBatch CreateBatch(Mesh mesh, Material material, Transform[] transforms, uint[] tints = null, Animator[] animators = null, Vector4[] datas = null)
        {
            // All checks run before any work: transforms must be non-null with at least one
            // element, and each optional array, when given, must match its length, so 3 transforms
            // with 2 tints throws on tints.
            if (transforms == null)
            {
                throw new ArgumentNullException(nameof(transforms));
            }

            if (transforms.Length < 1)
            {
                throw new ArgumentException("Transforms array must have one element or more");
            }

            if (tints != null && tints.Length != transforms.Length)
            {
                throw new ArgumentException("Tints must have the same number of elements as transforms", nameof(tints));
            }

            if (animators != null && animators.Length != transforms.Length)
            {
                throw new ArgumentException("Animators must have the same number of elements as transforms", nameof(animators));
            }

            if (datas != null && datas.Length != transforms.Length)
            {
                throw new ArgumentException("Datas must have the same number of elements as transforms", nameof(datas));
            }

            // batch is declared without an initializer, so C# requires every field of
            // MeshRenderBatchData to be assigned below before it is used; any field added to that
            // struct must also be set here.
            MeshRenderBatchData batch;
            // The mesh and material handles are taken once and shared by every instance in the
            // batch.
            batch.MeshPtr = mesh.GetPtrOrThrow();
            batch.MaterialPtr = material.GetPtrOrThrow();
            // There is one instance per transform, filled by index i, so each optional array lines
            // up with transforms.
            batch.Instances = new MeshRenderInstanceData[transforms.Length];
            for (int i = 0; i < transforms.Length; ++i)
            {
                batch.Instances[i].Transform = transforms[i];
                if(animators != null)
                {
                    // With an animators array, each element is converted on its own through
                    // GetPtrOrNull; without one, every instance gets a zero animator handle.
                    batch.Instances[i].Animator = animators[i].GetPtrOrNull();
                }
                else
                {
                    batch.Instances[i].Animator = IntPtr.Zero;
                }
                if(tints != null)
                {
                    batch.Instances[i].Tint = tints[i];
                }
                else
                {
                    // Without tints, every instance gets uint.MaxValue, with all 32 bits set; 3
                    // transforms and no tints give three tints of 0xFFFFFFFF.
                    batch.Instances[i].Tint = uint.MaxValue;
                }
                if(datas != null)
                {
                    batch.Instances[i].Data = datas[i];
                }
                else
                {
                    // Without datas, every instance gets a zero vector, the same as the default
                    // data in Render.
                    batch.Instances[i].Data = new Vector4();
                }
            }

            // The packed data is wrapped so it can be kept and passed to RenderBatches later
            // without repeating the validation or conversion.
            return new MeshRenderBatch(batch);
        }

        public void RenderBatches(MeshRenderBatch[] batches)
        {
            if(batches == null)
            {
                throw new ArgumentNullException(nameof(batches));
            }

            // Each batch's _data struct is copied into a new array on every call, while its
            // Instances array is shared, so all batches reach the host in one internal call.
            INTL_RenderMeshBatches(Ptr, batches.Select(t => t._data).ToArray());
        }
    }
}
