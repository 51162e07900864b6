using System;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
    /// <summary>
    /// Plays and blends animations on a skeleton across a fixed number of channels, each holding
    /// several tracks.
    /// </summary>
    public class Animator : ScriptingObject
    {
        /// <summary>
        /// The managed object is passed in so the engine can keep a link back to this instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)] static extern IntPtr INTL_Create(object obj, IntPtr skeletonPtr, int channelCount);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern int INTL_GetChannelCount(IntPtr ptr);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern int INTL_GetTrackCount(IntPtr ptr, int channel);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern AnimatorTrackState INTL_GetTrackState(IntPtr ptr, int channel, int track);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern Animation INTL_GetTrackAnimation(IntPtr ptr, int channel, int track);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern float INTL_GetTrackProgress(IntPtr ptr, int channel, int track);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern float INTL_GetTrackFadeProgress(IntPtr ptr, int channel, int track);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern float INTL_GetTrackDuration(IntPtr ptr, int channel, int track);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern float INTL_GetTrackFadeInDuration(IntPtr ptr, int channel, int track);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern float INTL_GetTrackFadeOutDuration(IntPtr ptr, int channel, int track);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern int INTL_GetBoneParent(IntPtr ptr, int bone);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern Transform INTL_GetBoneLocalTransform(IntPtr ptr, int bone);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern Transform INTL_GetBoneTransform(IntPtr ptr, int bone);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern Quaternion INTL_GetBoneCustomParentRotation(IntPtr ptr, int bone);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern void INTL_SetBoneCustomParentRotation(IntPtr ptr, int bone, ref Quaternion value);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern Transform INTL_GetBoneCustomTransform(IntPtr ptr, int bone);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern void INTL_SetBoneCustomTransform(IntPtr ptr, int bone, ref Transform value);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern void INTL_Play(IntPtr ptr, int channel, IntPtr animationPtr,
                float startTime, float endTime, float duration,
                AnimatorWrapMode wrapMode, float weight, float[] boneWeights,
                float fadeInDuration, float fadeOutDuration,
                AnimatorFlags flags, int rootBone);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern void INTL_Stop(IntPtr ptr, int channel, float fadeOutDuration);

        /// <summary>
        /// The base gets a zero pointer first and SetPtr fills it in once the engine has built the
        /// animator for this instance.
        /// </summary>
        public Animator(Skeleton skeleton, int channelCount = 1) : base(IntPtr.Zero)
        {
            // The channel count is fixed at creation, and ChannelCount reads it back.
            SetPtr(INTL_Create(this, skeleton.GetPtrOrThrow(), channelCount));
        }

        internal Animator(IntPtr ptr) : base(ptr)
        {
        }

        internal override IntPtr Create()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        ///     Amount of parallel animation channels.
        /// </summary>
        public int ChannelCount
        {
            get { return INTL_GetChannelCount(Ptr); }
        }

        public int GetTrackCount(int channel)
        {
            return INTL_GetTrackCount(Ptr, channel);
        }

        public AnimatorTrackState GetTrackState(int channel, int track)
        {
            return INTL_GetTrackState(Ptr, channel, track);
        }

        /// <summary>
        ///     Animation being executed in given track.
        /// </summary>
        public Animation GetTrackAnimation(int channel, int track)
        {
            return INTL_GetTrackAnimation(Ptr, channel, track);
        }

        /// <summary>
        ///     Progress within the animation execution [0..1].
        /// </summary>
        public float GetTrackProgress(int channel, int track)
        {
            return INTL_GetTrackProgress(Ptr, channel, track);
        }

        /// <summary>
        ///     Current interpolation position of the animation execution within the fading state [0..1].
        /// </summary>
        public float GetTrackFadeProgress(int channel, int track)
        {
            return INTL_GetTrackFadeProgress(Ptr, channel, track);
        }

        public float GetTrackDuration(int channel, int track)
        {
            return INTL_GetTrackDuration(Ptr, channel, track);
        }

        public float GetTrackFadeInDuration(int channel, int track)
        {
            return INTL_GetTrackFadeInDuration(Ptr, channel, track);
        }

        public float GetTrackFadeOutDuration(int channel, int track)
        {
            return INTL_GetTrackFadeOutDuration(Ptr, channel, track);
        }

        /// <summary>
        ///     Parent bone index of a bone in targeted skeleton.
        /// </summary>
        /// <returns>Negative if not attached to another bone (root).</returns>
        public int GetBoneParent(int bone)
        {
            return INTL_GetBoneParent(Ptr, bone);
        }

        /// <summary>
        ///     Transform of the bone in relation to its parent.
        /// </summary>
        public Transform GetBoneLocalTransform(int bone)
        {
            return INTL_GetBoneLocalTransform(Ptr, bone);
        }

        /// <summary>
        ///     Transform of the bone in world space.
        /// </summary>
        public Transform GetBoneTransform(int bone)
        {
            return INTL_GetBoneTransform(Ptr, bone);
        }

        /// <summary>
        ///     User defined rotation which is performed in the parent bone's space.
        /// </summary>
        public Quaternion GetBoneCustomParentRotation(int bone)
        {
            return INTL_GetBoneCustomParentRotation(Ptr, bone);
        }

        /// <summary>
        /// Quaternion and Transform are passed by ref only to avoid copying the struct; the
        /// caller's value is a local copy.
        /// </summary>
        public void SetBoneCustomParentRotation(int bone, Quaternion value)
        {
            INTL_SetBoneCustomParentRotation(Ptr, bone, ref value);
        }

        /// <summary>
        ///     User defined transform which is performed in the bone's local space.
        /// </summary>
        public Transform GetBoneCustomTransform(int bone)
        {
            return INTL_GetBoneCustomTransform(Ptr, bone);
        }

        public void SetBoneCustomTransform(int bone, Transform value)
        {
            INTL_SetBoneCustomTransform(Ptr, bone, ref value);
        }

        /// <param name="startTime">Normalized start time of animation to start playing. Value must be between [0..1].</param>
        /// <param name="endTime">Normalized end time of animation to stop playing. Value must be between [0..1].</param>
        /// <param name="duration">
        ///     Time in seconds how long the animation may last. Too small durations can cause timing snap. 
        ///     If negative, use normal animation duration: (end-start) * animation duration.
        /// </param>
        /// <param name="weight">Weight to define how the animation affect to calculation.</param>
        /// <param name="boneWeights">Per bone weights. Defines how each bone is affected by the animation.</param>
        /// <param name="fadeInDuration">Duration in seconds for fading in the animation affection.</param>
        /// <param name="fadeOutDuration">Duration in seconds for fading out the animation affection.</param>
        /// <param name="rootBone">Root bone of the animation, from where to start applying changes. If negative, take the first bone found, depends on implementation.</param>
        public void Play(int channel, Animation animation,
                float startTime, float endTime, float duration,
                AnimatorWrapMode wrapMode = AnimatorWrapMode.None,
                float weight = 1.0f, float[] boneWeights = null,
                float fadeInDuration = 0.0f, float fadeOutDuration = 0.0f,
                AnimatorFlags flags = AnimatorFlags.None, int rootBone = -1)
        {
            // For duration, a negative value lets the engine derive it: start 0.2, end 0.7 on a 2
            // second clip gives 1 second.
            INTL_Play(Ptr, channel, animation.GetPtrOrThrow(), startTime, endTime, duration, wrapMode, weight, boneWeights, fadeInDuration, fadeOutDuration, flags, rootBone);
        }

        /// <summary>
        ///     Immediately cancel playing animation in given track index.
        /// </summary>
        public void Stop(int channel, float fadeOutDuration = -1.0f)
        {
            INTL_Stop(Ptr, channel, fadeOutDuration);
        }
    }
}
