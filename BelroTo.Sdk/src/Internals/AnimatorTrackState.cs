namespace BelroTo.Sdk.Internals
{
    /// <summary>
    /// Defines the playback state of an animator track.
    /// </summary>
    public enum AnimatorTrackState : int
    {
        /// <summary>
        /// The track is currently stopped, and not producing data.
        /// </summary>
        Stopped,

        /// <summary>
        /// The track is playing its current animation data.
        /// </summary>
        Playing,

        /// <summary>
        /// The track has ended, because it has fully faded out, or has received an error.
        /// </summary>
        Ended,

        /// <summary>
        /// The track is fading into the requested data.
        /// </summary>
        FadingIn,

        /// <summary>
        /// The track is fading out the current animation data.
        /// </summary>
        FadingOut
    }
}
