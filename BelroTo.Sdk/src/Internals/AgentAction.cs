/*
 * Wraps an engine-side action asset that pairs an animation and skeleton with playback settings:
 * wrap mode, flags, network mode, normalized start and end, duration, fade times and per-bone
 * weights. Every member forwards to an InternalCall function with the native handle Ptr, so each
 * get and set reads or writes the engine object directly and nothing is cached here.
 * Agent.PlayAction passes such an instance's handle to the engine, and Agent.GetAction returns
 * one.
 */
using System;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
    public class AgentAction : Asset
    {
        /// <summary>
        /// Lacking an access modifier, this binding is private by default, like the others.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)] static extern Animation INTL_GetAnimation(IntPtr ptr);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern Skeleton INTL_GetSkeleton(IntPtr ptr);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern AnimatorWrapMode INTL_GetWrapMode(IntPtr ptr);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern void INTL_SetWrapMode(IntPtr ptr, AnimatorWrapMode value);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern AnimatorFlags INTL_GetPlayFlags(IntPtr ptr);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern void INTL_SetPlayFlags(IntPtr ptr, AnimatorFlags value);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern AgentActionNetworkMode INTL_GetNetworkMode(IntPtr ptr);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern void INTL_SetNetworkMode(IntPtr ptr, AgentActionNetworkMode value);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern float INTL_GetStartTime(IntPtr ptr);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern void INTL_SetStartTime(IntPtr ptr, float value);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern float INTL_GetEndTime(IntPtr ptr);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern void INTL_SetEndTime(IntPtr ptr, float value);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern float INTL_GetDuration(IntPtr ptr);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern void INTL_SetDuration(IntPtr ptr, float value);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern float INTL_GetFadeInDuration(IntPtr ptr);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern void INTL_SetFadeInDuration(IntPtr ptr, float value);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern float INTL_GetFadeOutDuration(IntPtr ptr);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern void INTL_SetFadeOutDuration(IntPtr ptr, float value);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern float INTL_GetBoneWeight(IntPtr ptr, int index);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern void INTL_SetBoneWeight(IntPtr ptr, int index, float value);

        /// <summary>
        /// Goes through Asset's parameterless constructor and binds no native handle here.
        /// </summary>
        public AgentAction()
        { 
        }

        /// <summary>
        /// Wraps a handle that already exists on the engine side; being internal, only this
        /// assembly can call it.
        /// </summary>
        internal AgentAction(IntPtr ptr) : base(ptr)
        {
        }

        /// <summary>
        /// Throwing here means this type cannot allocate its own native counterpart through Create.
        /// </summary>
        internal override IntPtr Create()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        ///     The animation that the action shall play.
        /// </summary>
        public Animation Animation
        {
            // Read-only: there is no setter, so the animation and skeleton are fixed by the asset
            // itself.
            get { return INTL_GetAnimation(Ptr); }
        }

        /// <summary>
        ///     The skeleton that the animation performed on.
        /// </summary>
        public Skeleton Skeleton
        {
            get { return INTL_GetSkeleton(Ptr); }
        }

        public AnimatorWrapMode WrapMode
        {
            get { return INTL_GetWrapMode(Ptr); }
            // Setters write straight through to the native asset; no range or combination check
            // happens on the managed side.
            set { INTL_SetWrapMode(Ptr, value); }
        }

        public AnimatorFlags PlayFlags
        {
            get { return INTL_GetPlayFlags(Ptr); }
            set { INTL_SetPlayFlags(Ptr, value); }
        }

        public AgentActionNetworkMode NetworkMode
        {
            get { return INTL_GetNetworkMode(Ptr); }
            set { INTL_SetNetworkMode(Ptr, value); }
        }

        /// <summary>
        ///     Start time within the progress [0..1] to start playing.
        /// </summary>
        public float StartTime
        {
            // Start and end are fractions of the animation's progress, so StartTime 0.25 with
            // EndTime 0.75 covers its middle half; unlike SetBoneWeight, no [0..1] check is made
            // here.
            get { return INTL_GetStartTime(Ptr); }
            set { INTL_SetStartTime(Ptr, value); }
        }

        /// <summary>
        ///     End time within the progress [0..1] to stop playing.
        /// </summary>
        public float EndTime
        {
            get { return INTL_GetEndTime(Ptr); }
            set { INTL_SetEndTime(Ptr, value); }
        }

        /// <summary>
        ///     Duration of the executation in seconds.
        /// </summary>
        public float Duration
        {
            get { return INTL_GetDuration(Ptr); }
            // No sign check is made here, unlike Agent.SetActionSpeed, which rejects values at or
            // below zero.
            set { INTL_SetDuration(Ptr, value); }
        }

        /// <summary>
        ///     Duration of the fading in in seconds.
        /// </summary>
        public float FadeInDuration
        {
            get { return INTL_GetFadeInDuration(Ptr); }
            set { INTL_SetFadeInDuration(Ptr, value); }
        }

        /// <summary>
        ///     Duration of the fading out in seconds.
        /// </summary>
        public float FadeOutDuration
        {
            get { return INTL_GetFadeOutDuration(Ptr); }
            set { INTL_SetFadeOutDuration(Ptr, value); }
        }

        public float GetBoneWeight(int index)
        {
            // Reads the weight at the given index; the index is passed on with no bounds check.
            return INTL_GetBoneWeight(Ptr, index);
        }

        /// <param name="value">[0..1]</param>
        public void SetBoneWeight(int index, float value)
        {
            // Inclusive range: 0 and 1 are accepted while -0.1 or 1.01 throw before the engine is
            // called; NaN fails both comparisons and is passed on.
            if (value < 0.0f || value > 1.0f)
                throw new ArgumentOutOfRangeException(nameof(value));
            INTL_SetBoneWeight(Ptr, index, value);
        }
    }
}
