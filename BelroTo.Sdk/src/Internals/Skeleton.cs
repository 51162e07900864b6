/*
 * Exposes a skeleton asset's bones read-only, by forwarding each query to the host runtime with
 * the wrapped handle and a bone index. Create throws, so instances only come from an existing
 * handle through the internal constructor.
 */
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
    public class Skeleton : Asset
    {
        /*
         * 
         * Internal Calls
         * 
         */
#region INTERNAL_CALLS
        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern int INTL_GetBoneCount(System.IntPtr ptr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern string INTL_GetBoneName(System.IntPtr ptr, int bone);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern int INTL_GetBoneParent(System.IntPtr ptr, int bone);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern Transform INTL_GetBoneLocalTransform(System.IntPtr ptr, int bone);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern Transform INTL_GetBoneTransform(System.IntPtr ptr, int bone);
#endregion

        internal Skeleton(System.IntPtr ptr) : base(ptr) { }

        /// <summary>
        /// Skeletons can't be created from managed code by this route; they are obtained from the
        /// host as an existing handle.
        /// </summary>
        internal override System.IntPtr Create()
        {
            throw new System.NotSupportedException();
        }

        public int BoneCount => INTL_GetBoneCount(Ptr);

        /// <summary>
        /// The bone index is passed straight to the host; no range check against BoneCount is made
        /// here, in this or the other bone methods.
        /// </summary>
        public string GetBoneName(int bone)
        {
            return INTL_GetBoneName(Ptr, bone);
        }

        public int GetBoneParent(int bone)
        {
            return INTL_GetBoneParent(Ptr, bone);
        }

        public Transform GetBoneLocalTransform(int bone)
        {
            return INTL_GetBoneLocalTransform(Ptr, bone);
        }

        public Transform GetBoneTransform(int bone)
        {
            return INTL_GetBoneTransform(Ptr, bone);
        }
    }
}
