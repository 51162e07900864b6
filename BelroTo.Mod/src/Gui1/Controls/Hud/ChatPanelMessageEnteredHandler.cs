/*
 * Declares a handler for a ChatPanel message entry that receives the sender and the event
 * arguments.
 */
namespace BelroTo.Mod.Gui1.Controls.Hud
{
    internal delegate void ChatPanelMessageEnteredHandler(ChatPanel sender, ChatPanelMessageEnteredEventArgs e);
}
