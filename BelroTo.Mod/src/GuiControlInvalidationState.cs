namespace BelroTo.Mod
{
    /// <summary>
    /// Work a GuiControl's next Render has to do: nothing (Valid), an update of its widget, or a
    /// rebuild.
    /// </summary>
    public enum GuiControlInvalidationState
    {
        None,
        RequiresUpdate,
        RequiresRedraw,
        Valid = None
    }
}
