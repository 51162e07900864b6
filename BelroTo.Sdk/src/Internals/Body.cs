/*
 * Wraps a native body asset made of parts, each pairing a shape with a physics material, plus one
 * bounding volume; every member forwards to an InternalCall function with the inherited Ptr
 * handle. AddPart appends a part by passing the native pointers of both arguments, and GetShape
 * and GetPhysicsMaterial read a part back by the same index, bounded by PartCount.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
    public class Body : Asset
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern IntPtr INTL_Create(object o);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern int INTL_GetPartCount(IntPtr ptr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_AddPart(IntPtr ptr, IntPtr shapePtr, IntPtr physicsMaterialPtr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern Shape INTL_GetShape(IntPtr ptr, int part);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern PhysicsMaterial INTL_GetPhysicsMaterial(IntPtr ptr, int part);



        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_GetBoundingVolume(IntPtr ptr, out Vector3 min, out Vector3 max);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_SetBoundingVolume(IntPtr ptr, ref Vector3 min, ref Vector3 max);



        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_EndUpdate(IntPtr ptr, BodyUpdateFlags flags);



        public Body()
        {
        }

        internal Body(IntPtr ptr)
            : base(ptr)
        {
        }

        internal override IntPtr Create()
        {
            return INTL_Create(this);
        }



        public int PartCount
        {
            get { return INTL_GetPartCount(Ptr); }
        }

        /// <summary>
        /// Both arguments are dereferenced, so a null shape or material throws
        /// NullReferenceException before any native call; their pointers come from GetPtrOrThrow.
        /// </summary>
        public void AddPart(Shape shape, PhysicsMaterial physicsMaterial)
        {
            INTL_AddPart(Ptr, shape.GetPtrOrThrow(), physicsMaterial.GetPtrOrThrow());
        }

        /// <summary>
        /// part is not range-checked here; valid indices pair with PartCount.
        /// </summary>
        public Shape GetShape(int part)
        {
            return INTL_GetShape(Ptr, part);
        }

        public PhysicsMaterial GetPhysicsMaterial(int part)
        {
            return INTL_GetPhysicsMaterial(Ptr, part);
        }



        /// <summary>
        /// Forwards flags unchanged to the native EndUpdate.
        /// </summary>
        public void EndUpdate(BodyUpdateFlags flags)
        {
            INTL_EndUpdate(Ptr, flags);
        }



        public BoundingVolume BoundingVolume
        {
            get
            {
                // The native out parameters write Min and Max straight into the new volume's
                // fields.
                BoundingVolume volume = new BoundingVolume();
                INTL_GetBoundingVolume(Ptr, out volume.Min, out volume.Max);
                return volume;
            }

            set { INTL_SetBoundingVolume(Ptr, ref value.Min, ref value.Max); }
        }
    }
}
