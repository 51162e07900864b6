namespace BelroTo.Mod
{
    /// <summary>
    /// Answer of HSMState.OnReceiveEvent; Handled stops the event going to deeper states.
    /// </summary>
    public enum EEventHandleRes
    {
        Handled,
        NotHandled
    }
}
