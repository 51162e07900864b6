/*
 * Provides chat input panels. The abstract base lays out a header, a "Say: " text field and Ok and
 * Close buttons. Each subclass supplies the header text, the key the GUI manager knows the panel
 * by, and how the typed text is sent. Pressing Ok closes the panel, sends the text and then clears
 * the field.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.GameModes.ConquestBattle
{
    abstract class AbstractChatPanel : GuiPanel
    {
        /// <summary>
        /// Holds the typed text. SendMessage implementations read it, so it must stay filled until
        /// they return.
        /// </summary>
        protected GuiInputElement<string> _message;

        public AbstractChatPanel()
        {
            // CreateElement calls the abstract ChatName from the base constructor, before any
            // subclass constructor body runs, so overrides must not depend on subclass fields.
            CreateElement();
        }

        void CreateElement()
        {
            BackColor = GuiDefaultStyle.TransparentPanelBackground;

            var vLayout = new GuiVBoxLayout();
            vLayout.AddChild(new PanelHeader(Close, 60, 10, ChatName()));
            vLayout.AddSeparator();

            _message = new GuiInputElement<string>(LayoutDirection.Horizontal, "Say: ", "");
            vLayout.AddChild(_message);
            vLayout.AddSeparator();


            var hLayout = new GuiHBoxLayout();

            hLayout.AddChild(GuiDefaultStyle.CreateButton("Ok", Send, 12));
            hLayout.AddChild(GuiDefaultStyle.CreateButton("Close", Close, 12));

            vLayout.AddChild(hLayout);

            Layout = vLayout;
        }

        void Send()
        {
            // SendMessage runs before the field is cleared on the next line; clearing first would
            // send an empty message.
            Close();
            SendMessage();
            _message.Value = "";
        }
        protected abstract string ChatName();
        protected abstract void SendMessage();

        public override void Close()
        {
            base.Close();
            // Also hides the panel through the GUI manager under the subclass's PanelName, so
            // PanelName must match the key the panel was registered with.
            BelroTo.Game.GuiManager.HideControl(PanelName);
        }

        protected abstract string PanelName { get; }
    }

    class AllChatPanel : AbstractChatPanel
    {
        public const string Name = "AllChatPanel";

        protected override string PanelName => Name;
        protected override string ChatName()
        {
            return "Say to all";
        }

        protected override void SendMessage()
        {
            ConquestBattleNetworkMessages.ConquestChatMessage.SendToServer(_message.Value, ChatType.All);
        }
    }
}
