namespace BelroTo.Sdk.Internals
{
    /// <summary>
    /// Defines common behaviors for an animator.
    /// </summary>
    [System.Flags]
    public enum AnimatorFlags : int
    {
        /// <summary>
        /// No special flags are set.
        /// </summary>
        None = 0,

        /// <summary>
        /// Prevents the animator from taking fading progress from other animations.
        /// </summary>
        PreventFadeProgress = (1 << 0)
    }
}
