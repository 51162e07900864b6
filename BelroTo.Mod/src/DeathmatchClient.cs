/*
 * Client state for this game mode that, on creation, shows a five-second centred welcome message
 * with the local player's name through the GUI the base constructor creates.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    class DeathmatchClient : ClientEntity
    {
        public DeathmatchClient()
        {
            GuiObject message = Gui.Add("Welcome To BelroTo, \n" + Network.MyPlayer.Name);
            message.Duration = 5f;
            message.WidgetTextHorizontal = TextHorizontalAlignment.Center;
            message.WidgetTextVertical = TextVerticalAlignment.Middle;
            message.TextSize = new Vector2(10, 10);
            message.WidgetPosition = new Vector2(0f, 30f);
        }
    }
}
