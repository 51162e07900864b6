/*
 * Wraps a native blueprint asset: every member forwards to a runtime-implemented INTL_ function
 * along with the Ptr handle inherited from Asset. A blueprint holds indexed models and bodies,
 * each with a transform, plus separate physics and visual bounding volumes. The index getters pair
 * with ModelCount and BodyCount, and CreateEntity instantiates an entity from the blueprint.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
    public class Blueprint : Asset
    {
        /// <summary>
        /// InternalCall methods have no managed body; the runtime binds them to native code, so
        /// each signature must match the native side.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern IntPtr INTL_Create(object o);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern Entity INTL_CreateEntity(IntPtr ptr, BlueprintCreationMode mode, EntityBodyPhysicsMode physicsMode, ref PhysicsObjectInteractions physicsInteractions);



        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern Int32 INTL_GetModelCount(IntPtr ptr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern Model INTL_GetModel(IntPtr ptr, Int32 index);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern Transform INTL_GetModelTransform(IntPtr ptr, Int32 index);


        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern Int32 INTL_GetBodyCount(IntPtr ptr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern Body INTL_GetBody(IntPtr ptr, Int32 index);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern Transform INTL_GetBodyTransform(IntPtr ptr, Int32 index);


        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_GetPhysicsBoundingVolume(IntPtr ptr, out Vector3 min, out Vector3 max);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_SetPhysicsBoundingVolume(IntPtr ptr, ref Vector3 min, ref Vector3 max);



        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_GetVisualBoundingVolume(IntPtr ptr, out Vector3 min, out Vector3 max);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_SetVisualBoundingVolume(IntPtr ptr, ref Vector3 min, ref Vector3 max);



        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_EndUpdate(IntPtr ptr, BlueprintUpdateFlags flags);



        public Blueprint()
        {
        }

        internal Blueprint(IntPtr ptr)
            : base(ptr)
        {
        }

        /// <summary>
        /// Passes this managed instance to native code and returns the pointer created there.
        /// </summary>
        internal override IntPtr Create()
        {
            return INTL_Create(this);
        }



        /// <summary>
        /// Because the default for physicsInteractions is written as new
        /// PhysicsObjectInteractions(), that type is a value type, so the ref gives native code
        /// this method's own copy and changes made there never reach the caller.
        /// </summary>
        public Entity CreateEntity(BlueprintCreationMode mode = BlueprintCreationMode.Both, EntityBodyPhysicsMode physicsMode = EntityBodyPhysicsMode.Static, PhysicsObjectInteractions physicsInteractions = new PhysicsObjectInteractions())
        {
            return INTL_CreateEntity(Ptr, mode, physicsMode, ref physicsInteractions);
        }



        /// <summary>
        /// No managed range check is made here; valid indices pair with ModelCount, and index
        /// defaults to the first model.
        /// </summary>
        public Model GetModel(int index = 0)
        {
            return INTL_GetModel(Ptr, index);
        }

        public Transform GetModelTransform(int index = 0)
        {
            return INTL_GetModelTransform(Ptr, index);
        }


        /// <summary>
        /// Unlike GetModel, index has no default; it pairs with BodyCount.
        /// </summary>
        public Body GetBody(int index)
        {
            return INTL_GetBody(Ptr, index);
        }

        public Transform GetBodyTransform(int index)
        {
            return INTL_GetBodyTransform(Ptr, index);
        }


        /// <summary>
        /// Forwards flags unchanged; what each flag triggers is decided in native code.
        /// </summary>
        public void EndUpdate(BlueprintUpdateFlags flags)
        {
            INTL_EndUpdate(Ptr, flags);
        }



        /// <summary>
        /// Read from native code on every access rather than cached.
        /// </summary>
        public int BodyCount
        {
            get { return INTL_GetBodyCount(Ptr); }
        }

        public int ModelCount
        {
            get { return INTL_GetModelCount(Ptr); }
        }



        public BoundingVolume PhysicsBoundingVolume
        {
            get
            {
                // The native out parameters write Min and Max straight into the new volume's
                // fields.
                BoundingVolume volume = new BoundingVolume();
                INTL_GetPhysicsBoundingVolume(Ptr, out volume.Min, out volume.Max);
                return volume;
            }

            set { INTL_SetPhysicsBoundingVolume(Ptr, ref value.Min, ref value.Max); }
        }



        public BoundingVolume VisualBoundingVolume
        {
            get
            {
                BoundingVolume volume = new BoundingVolume();
                INTL_GetVisualBoundingVolume(Ptr, out volume.Min, out volume.Max);
                return volume;
            }

            // Same pattern as PhysicsBoundingVolume, but through the visual natives.
            set { INTL_SetVisualBoundingVolume(Ptr, ref value.Min, ref value.Max); }
        }
    }
}
