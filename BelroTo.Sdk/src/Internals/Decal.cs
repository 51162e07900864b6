/*
 * Wraps a native decal asset that holds one material, forwarding every member to an InternalCall
 * function with the inherited Ptr handle.
 */
using System;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
    public class Decal : Asset
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern IntPtr INTL_Create(object o);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern Material INTL_GetMaterial(IntPtr ptr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_SetMaterial(IntPtr ptr, IntPtr materialPtr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_Preload(IntPtr ptr);



        public Decal()
        {
        }

        internal Decal(IntPtr ptr)
            : base(ptr)
        {
        }

        internal override IntPtr Create()
        {
            return INTL_Create(this);
        }



        /// <summary>
        /// Only passes the handle to native code; what gets loaded is decided there.
        /// </summary>
        public void Preload()
        {
            INTL_Preload(Ptr);
        }



        public Material Material
        {
            get { return INTL_GetMaterial(Ptr); }
            // value is dereferenced, so assigning null throws NullReferenceException; the material
            // reaches native code as its pointer from GetPtrOrThrow.
            set { INTL_SetMaterial(Ptr, value.GetPtrOrThrow()); }
        }
    }
}
