/*
 * Wraps a native creature asset: a skeleton plus hitbox parts, where a bone index, a body and a
 * transform are each looked up by the same part index. Every member forwards to an InternalCall
 * function with the inherited Ptr, and HitboxPartCount bounds the indices.
 */
using System;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
    public class Creature : Asset
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern IntPtr INTL_Create(object o);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern Skeleton INTL_GetSkeleton(IntPtr ptr);



        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern int INTL_GetHitboxPartCount(IntPtr ptr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern int INTL_GetHitboxPartBone(IntPtr ptr, int index);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern Body INTL_GetHitboxPartBody(IntPtr ptr, int index);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern Transform INTL_GetHitboxPartTransform(IntPtr ptr, int index);



        public Creature()
        {
        }

        internal Creature(IntPtr ptr)
            : base(ptr)
        {
        }

        /// <summary>
        /// Hands this instance to native code and returns the pointer created there.
        /// </summary>
        internal override IntPtr Create()
        {
            return INTL_Create(this);
        }



        /// <summary>
        /// Returns the part's bone as an int rather than as an object.
        /// </summary>
        public int GetHitboxPartBone(int index)
        {
            return INTL_GetHitboxPartBone(Ptr, index);
        }

        public Body GetHitboxPartBody(int index)
        {
            return INTL_GetHitboxPartBody(Ptr, index);
        }

        public Transform GetHitboxPartTransform(int index)
        {
            return INTL_GetHitboxPartTransform(Ptr, index);
        }



        /// <summary>
        /// Skeleton and HitboxPartCount are read from native code on each access, not cached.
        /// </summary>
        public Skeleton Skeleton
        {
            get { return INTL_GetSkeleton(Ptr); }
        }

        public int HitboxPartCount
        {
            get { return INTL_GetHitboxPartCount(Ptr); }
        }
    }
}
