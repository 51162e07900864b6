namespace BelroTo.Mod.Battlegrounds.Logic.NotificationSystem
{
    /// <summary>
    /// Client notifications of a battle (Gamemode.ClientNotifications). The gamemodes only create
    /// it; nothing asks it for notifications yet, so it holds no more than the flag it was made with.
    /// </summary>
    internal class ClientNotificationPoller
    {
        public readonly bool Polling;

        public ClientNotificationPoller(bool polling)
        {
            Polling = polling;
        }
    }
}
