namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// What a control's next render draws again (see <see cref="Control.InvalidationState"/>).
    /// </summary>
    public enum ControlInvalidationState
    {
        None,
        Children,
        Absolute,
    }
}
