namespace BelroTo.Sdk.Internals
{
    /// <summary>
    /// Defines loop behaviors for an animator.
    /// </summary>
    public enum AnimatorWrapMode : int
    {
        /// <summary>
        /// Do not perform any looping behavior, stop the animator instead.
        /// </summary>
        None,

        /// <summary>
        /// Rewind the animator to the start when it reaches the end.
        /// </summary>
        Loop,

        /// <summary>
        /// Keep the animator on the last frame indefinitely.
        /// </summary>
        Keep,

        /// <summary>
        /// Attempt to seamlessly fade and rewind the animator.
        /// </summary>
        Fade,

        // Other spellings callers use
        Stop = None,
        Once = None,
        ONCE = None,
        Single = None,
        Clamp = Keep,
        Once_HoldLastFrame = Keep,
        Wrap = Loop,
        RepeatInfinite = Loop,
    }
}
