using BelroTo.Mod.Gui1.Controls.Hud;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Color = BelroTo.Sdk.Color;

namespace BelroTo.Mod
{
    /// <summary>
    /// The in-game chat of a game mode: IngameChat carries the messages over the network, and on
    /// a client this adds its ChatPanel to the mode's GUI, opens it on the global or team chat key,
    /// sends what is entered, and closes it again at the end of that frame.
    /// </summary>
    class IngameChatModular
    {
        public enum ChatType
        {
            Global,
            Team,
            Squad,
            System,
            None
        }

        private readonly IngameChat _chat;
        private ChatType _chatType = ChatType.Global;
        private bool _addedToGui;
        private bool _disabled;

        public ChatPanel ChatPanel => _chat.Panel;

        /// <summary>
        /// True from the frame the chat opens until the end of the frame it is closed in.
        /// </summary>
        public bool Activated { get; private set; }

        public IngameChatModular()
        {
            _chat = new IngameChat();
            if (ChatPanel == null)
                return;

            ChatPanel.MessageEntered += OnMessageEntered;
            ChatPanel.MessageCanceled += sender => BattleEvent.BattleFrameEnded(CloseAtFrameEnd, true);
            BattleEvent.BattleFrameStarted(Update, true);
        }

        private void Update(float time)
        {
            if (!_addedToGui && My.Gamemode?.NewGui != null)
            {
                My.Gamemode.NewGui.Add(ChatPanel, Alignment.BottomLeft);
                _addedToGui = true;
            }

            if (Activated || _disabled || !_addedToGui || ManualConfig.MyConfig.DisableChat)
                return;

            bool global = MappedInputHandler.KeyClicked(MappedInputKey.Global_Chat, true);
            bool team = MappedInputHandler.KeyClicked(MappedInputKey.Team_Chat, true);
            // Alt combinations on the chat keys are left to other handlers.
            if ((global || team) && !InputHandler.KeyDown(KeyCode.LeftAlt) && !InputHandler.KeyDown(KeyCode.RightAlt))
            {
                _chatType = team ? ChatType.Team : ChatType.Global;
                ChatPanel.SetChatType(_chatType);
                Activated = true;
                ChatPanel.Focus();
            }
        }

        /// <summary>
        /// The server relays a message to everybody but its sender, so the sender's own panel
        /// shows it here.
        /// </summary>
        private void OnMessageEntered(ChatPanel sender, ChatPanelMessageEnteredEventArgs e)
        {
            IngameChat.ChatMessage.SendToServer(Network.MyPlayer.Id, e.Message, _chatType.ToString());

            var data = Network.MyPlayer.Get<PlayerData>();
            if (data != null)
            {
                Color color = _chatType == ChatType.Team
                    ? new Color(60, 131, 21)
                    : (data.Team != null && data.Team.Active ? data.Team.GuiColor : Color.AliceBlue);
                ChatPanel.Add(data.GetName(color), e.Message, color);
            }

            BattleEvent.BattleFrameEnded(CloseAtFrameEnd, true);
        }

        private void CloseAtFrameEnd(float time)
        {
            Activated = false;
            BattleEvent.BattleFrameEnded(CloseAtFrameEnd, false);
        }

        /// <summary>
        /// Closes the chat panel if it is open.
        /// </summary>
        public void DeactivateChat()
        {
            if (Activated && ChatPanel != null && _addedToGui)
                ChatPanel.Unfocus();
            Activated = false;
        }

        /// <summary>
        /// Closes and hides the chat for the rest of the mode.
        /// </summary>
        public void DisableChat()
        {
            DeactivateChat();
            _disabled = true;
            if (ChatPanel != null)
                ChatPanel.Visible = false;
        }

        public void AddAlertMessage(string message)
        {
            ChatPanel?.Add("", message, Color.Orange);
        }
    }
}
