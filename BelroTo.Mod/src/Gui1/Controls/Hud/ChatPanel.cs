/*
 * A HUD chat panel that shows recent chat messages in an owner-drawn list. When focused, it
 * expands into a bordered window with a header and an input box. Focus and Unfocus switch between
 * the compact, unstyled state and the expanded one. Enter or Escape in the input box raises
 * MessageEntered or MessageCanceled and collapses the panel. UpdateMessages is handed to
 * BattleEvent.BattleFrameStarted in the constructor; it fades each message out once it has gone 20
 * seconds without a refresh while the input is hidden. Add appends messages and trims the list to
 * at most 33.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Gui;

namespace BelroTo.Mod.Gui1.Controls.Hud
{
    class ChatPanel : Control
    {
        private const string INPUT_HINT_TEXT = Gui1.Text.Chat.SayMessageHint;
        private static Color INPUT_HINT_COLOR = Color.White.Alpha(128);

        public const float FONT_SIZE = 20.0f;

        public const float LINE_HEIGHT = 18.0f;
        public const float LINE_WIDTH = 350.0f - 5.0f;
        public const float LINE_MARGIN_BOTTOM = 4.0f;

        private const float HEIGHT_FOCUSED = 706.0f;
        private const float HEIGHT = 250.0f;
        private const float WIDTH = 390.0f;

        private Style _noStyle;

        private Label _header;
        private ListBox<ChatMessage> _listMessages;
        private TextBox _inputField;

        public event ChatPanelMessageEnteredHandler MessageEntered;
        public event ControlEventHandler MessageCanceled;
        public event ControlEventHandler ChatOpenned;

        public ChatPanel()
        {
            // The unstyled skin still carries the bordered window's left, right and bottom content
            // margins, the header height on top and an extra 80 at the bottom. As a result the
            // list keeps the same inner placement whether or not the border is drawn.
            _noStyle = new Style() { Skin = new Skin() { ContentMargin = new Padding(Appearances.WindowThinBorderWithBar.Skin.ContentMargin.Left, Appearances.WindowHeader.Control.Default.Height, Appearances.WindowThinBorderWithBar.Skin.ContentMargin.Right, 80.0f + Appearances.WindowThinBorderWithBar.Skin.ContentMargin.Bottom) } };

            _header = new Label(Appearances.WindowHeader)
            {
                Text = "GLOBAL CHAT",
                Dock = DockStyle.Top,
                Visible = false
            };

            // The box starts with the hint text in half-transparent white. Focus and Unfocus both
            // clear the text, and only the colour differs between them afterwards.
            _inputField = new TextBox()
            {
                Text = INPUT_HINT_TEXT,
                Font = Appearances.SongStd.Regular(FONT_SIZE),
                ForeColor = INPUT_HINT_COLOR,
                Size = new Size(0.0f, 32.0f),
                Padding = new Padding(4f, 0.0f, 4f, 0.0f),
                Margin = new Padding(0.0f, 24.0f, 0.0f, 24.0f),
                Dock = DockStyle.Bottom,
                BackColor = Color.Black.Alpha(128),
                Visible = false
            };
            // Enter and Escape are caught in PreviewKeyDown and marked as input keys, so this
            // panel decides what they do.
            _inputField.PreviewKeyDown += InputFieldPreviewKeyDown;

            _listMessages = new ListBox<ChatMessage>()
            {
                Margin = new Padding(16f, 0.0f, 16f, 0.0f),
                Dock = DockStyle.Fill,
                SelectionMode = SelectionMode.None,
                DrawMode = DrawMode.OwnerDrawVariable,
            };
            // Each row becomes a ChatPanelMessage built in DrawListMessageItem. UpdateMessages
            // casts the list's controls back to that type, so the two must stay in step.
            _listMessages.DrawItem += DrawListMessageItem;

            base.ControlStyle = _noStyle;
            Size = new Size(WIDTH, HEIGHT);
            Children.Add(_header, _inputField, _listMessages);

            // UpdateMessages takes a time argument but measures age from World.Time.
            BattleEvent.BattleFrameStarted(UpdateMessages, true);
        }

        public void Focus()
        {
            base.ControlStyle = Appearances.WindowThinBorderWithBar;
            // Here and in Unfocus the size is multiplied by ScaleFactor, while the constructor
            // uses the unscaled constants.
            Size = new Size(WIDTH * ScaleFactor, HEIGHT_FOCUSED * ScaleFactor);
            _header.Visible = true;
            _inputField.Visible = true;
            _inputField.ObtainFocus();
            _inputField.Text = "";
            _inputField.ForeColor = Color.White;

            // Resetting LastRefresh makes every message fully visible again and restarts its
            // 20-second countdown for when the panel closes.
            for (int i = 0; i < _listMessages.Items.Count; i++)
            {
                _listMessages.Items[i].LastRefresh = World.Time;
            }

            ChatOpenned?.Invoke(this);
        }

        public void Unfocus()
        {
            base.ControlStyle = _noStyle;
            Size = new Size(WIDTH * ScaleFactor, HEIGHT * ScaleFactor);
            _header.Visible = false;
            _inputField.Visible = false;
            // Clearing the manager's focused control takes keyboard focus away from the input box.
            Manager.FocusedControl = null;
            _inputField.Text = "";
            _inputField.ForeColor = INPUT_HINT_COLOR;
        }

        private const float TIME_UNTIL_FADE = 20.0f;
        private const float FADE_TIME = 2.0f;
        public void UpdateMessages(float time)
        {
            for (var i = 0; i < _listMessages.Items.Count; i++)
            {
                // Control i of the list is assumed to belong to Items[i].
                var messageControl = (ChatPanelMessage)_listMessages._controls[i];
                var message = _listMessages.Items[i];

                // Example: a message 21 seconds old with the input hidden gets alpha max(0, 1 -
                // (21 - 20) / 2) = 0.5, and from 22 seconds on its alpha is 0. While the input box
                // is visible every message is held at alpha 1.
                var diff = (float)World.Time - (float)message.LastRefresh;
                if (diff >= TIME_UNTIL_FADE && !_inputField.Visible)
                {
                    message.Color = message.Color.Alpha(Mathf.Max(0, 1.0f - (diff - TIME_UNTIL_FADE) / FADE_TIME));
                }
                else
                {
                    message.Color = message.Color.Alpha(1.0f);
                }
                messageControl.Invalidate();
            }
        }

        /// <summary>
        /// This only raises MessageCanceled and does not collapse the panel.
        /// </summary>
        public void ForceCancel()
        {
            MessageCanceled?.Invoke(this);
        }

        public void Add(string name, string text, Color color)
        {
            _listMessages.Items.Add(new ChatMessage() { Timestamp = System.DateTime.UtcNow, LastRefresh = World.Time, Name = name, Message = text, Color = color });
            // Only one item is dropped per call, so the cap of 33 holds only while items come in
            // through this method alone.
            if (_listMessages.Items.Count > 33)
            {
                _listMessages.Items.RemoveAt(0);
            }
            ((ScrollableControl)_listMessages).VerticalScrolling = 1.0f;
        }

        /// <summary>
        /// Any other type leaves the header text as it was.
        /// </summary>
        public void SetChatType(IngameChatModular.ChatType type)
        {
            switch (type)
            {
                case IngameChatModular.ChatType.Global:
                    _header.Text = "GLOBAL CHAT";
                    break;
                case IngameChatModular.ChatType.Team:
                    _header.Text = "TEAM CHAT";
                    break;
                case IngameChatModular.ChatType.Squad:
                    _header.Text = "SQUAD CHAT";
                    break;
            }
        }

        private void InputFieldPreviewKeyDown(Control sender, ControlPreviewKeyDownEventArgs e)
        {
            if (e.Key == KeyCode.Enter)
            {
                e.IsInputKey = true;

                // Empty or whitespace-only input counts as a cancel. Otherwise the text goes
                // through TrimAndCompactWhiteSpace before it is raised.
                if (!string.IsNullOrWhiteSpace(_inputField.Text))
                {
                    MessageEntered?.Invoke(this, new ChatPanelMessageEnteredEventArgs(_inputField.Text.TrimAndCompactWhiteSpace()));
                }
                else
                {
                    MessageCanceled?.Invoke(this);
                }
                // On Enter the event fires before Unfocus, so handlers still see the expanded
                // panel. Escape collapses the panel first and then raises the event.
                Unfocus();
            }
            else if (e.Key == KeyCode.Escape)
            {
                e.IsInputKey = true;
                Unfocus();
                MessageCanceled?.Invoke(this);
            }
        }

        private void DrawListMessageItem(Control sender, DrawItemEventArgs<ChatMessage> e)
        {
            e.Control = new ChatPanelMessage(e.Item);
        }
    }

    /// <summary>
    /// Carries the entered text to MessageEntered handlers. Message is set only in the constructor.
    /// </summary>
    class ChatPanelMessageEnteredEventArgs
    {
        public ChatPanelMessageEnteredEventArgs(string message)
        {
            Message = message;
        }
        public string Message { get; private set; }
    }
}
