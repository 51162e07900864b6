/*
 * Exposes an engine animation asset's keyframes and pose evaluation, forwarding each call with the
 * native handle Ptr. Keys are addressed by bone index, then key index, with rotation keys
 * (Quaternion values) and translation keys (Vector3 values) kept in separate per-bone lists, each
 * with its own count and key times. The two Calculate methods pair the animation with a Skeleton's
 * handle to evaluate one bone at a given time. Create throws, so instances wrap handles received
 * from the engine.
 */
using System;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
    public class Animation : Asset
    {
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern int INTL_GetBoneCount(IntPtr ptr);
        /// <summary>
        /// Rotation and translation have separate key counts, so a bone may be keyed at different
        /// times for each; walk keys from 0 to count minus one per list.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern int INTL_GetRotationKeyCount(IntPtr ptr, int bone);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern float INTL_GetRotationKeyTime(IntPtr ptr, int bone, int key);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern Quaternion INTL_GetRotationKeyValue(IntPtr ptr, int bone, int key);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern int INTL_GetTranslationKeyCount(IntPtr ptr, int bone);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern float INTL_GetTranslationKeyTime(IntPtr ptr, int bone, int key);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern Vector3 INTL_GetTranslationKeyValue(IntPtr ptr, int bone, int key);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern Transform INTL_CalculateBoneLocalTransform(IntPtr ptr, IntPtr skeletonPtr, int bone, float time);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern Transform INTL_CalculateBoneTransform(IntPtr ptr, IntPtr skeletonPtr, int bone, float time);

        public Animation()
        {
        }

        internal Animation(IntPtr ptr) : base(ptr)
        {
        }

        internal override IntPtr Create()
        {
            // Throwing prevents this type from allocating its own native animation through Create.
            throw new NotSupportedException();
        }

        public int BoneCount
        {
            get { return INTL_GetBoneCount(Ptr); }
        }

        public int GetRotationKeyCount(int bone)
        {
            return INTL_GetRotationKeyCount(Ptr, bone);
        }

        public float GetRotationKeyTime(int bone, int key)
        {
            return INTL_GetRotationKeyTime(Ptr, bone, key);
        }

        public Quaternion GetRotationKeyValue(int bone, int key)
        {
            return INTL_GetRotationKeyValue(Ptr, bone, key);
        }

        public int GetTranslationKeyCount(int bone)
        {
            return INTL_GetTranslationKeyCount(Ptr, bone);
        }

        public float GetTranslationKeyTime(int bone, int key)
        {
            return INTL_GetTranslationKeyTime(Ptr, bone, key);
        }

        public Vector3 GetTranslationKeyValue(int bone, int key)
        {
            return INTL_GetTranslationKeyValue(Ptr, bone, key);
        }

        public Transform CalculateBoneLocalTransform(Skeleton skeleton, int bone, float time)
        {
            // Both calculations take the same inputs and differ only in the native function
            // called; bone and time are passed on unchecked.
            return INTL_CalculateBoneLocalTransform(Ptr, skeleton.GetPtrOrThrow(), bone, time);
        }

        public Transform CalculateBoneTransform(Skeleton skeleton, int bone, float time)
        {
            return INTL_CalculateBoneTransform(Ptr, skeleton.GetPtrOrThrow(), bone, time);
        }
    }
}
