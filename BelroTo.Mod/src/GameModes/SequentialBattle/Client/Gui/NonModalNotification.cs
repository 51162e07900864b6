/*
 * ShowNotification stores the texts, both callbacks and both keys, then makes the control visible;
 * the per-frame Update, registered in the constructor, checks the keys only while it is visible. A
 * second ShowNotification before an answer replaces the pending message and callbacks, so the
 * first pair never runs. The accept key is checked first, so if both keys are clicked in the same
 * frame only the accept action runs.
 */
using System;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    /// <summary>
    /// A message shown at the top of the screen that does not take the input: the player answers
    /// it with the accept or dismiss key while playing on. Either key hides it and runs its
    /// action.
    /// </summary>
    public class NonModalNotification : Control
    {
        private readonly Label _message;
        private readonly Label _keys;

        private Action _onAccept;
        private Action _onDismiss;
        private KeyCode _acceptKey;
        private KeyCode _dismissKey;

        public NonModalNotification()
        {
            ControlStyle = Appearances.WindowThinBorderWithBar;
            Size = new Size(600, 140);
            Anchor = AnchorStyle.Top;

            _message = new Label
            {
                Text = "",
                ForeColor = Color.White,
                Font = Appearances.SongStd.Regular(22),
                Size = new Size(560, 70),
                TextSizing = TextSizing.Limited
            };
            _keys = new Label
            {
                Text = "",
                ForeColor = Color.White,
                Font = Appearances.SongStd.Regular(20),
                Size = new Size(560, 30)
            };

            Children.Add(_message, Alignment.TopCenter, new Padding(0, 10, 0, 0));
            Children.Add(_keys, Alignment.BottomCenter, new Padding(0, 0, 0, 10));

            BattleEvent.BattleFrameStarted(Update, true);
        }

        public void ShowNotification(string message, string acceptMessage, string dismissMessage, Action onAccept, Action onDismiss, KeyCode acceptKey = KeyCode.F6, KeyCode dismissKey = KeyCode.F7)
        {
            _message.Text = message;
            // Keys are shown by enum name, so the defaults read like "[F6] Yes    [F7] No".
            _keys.Text = $"[{acceptKey}] {acceptMessage}    [{dismissKey}] {dismissMessage}";
            _onAccept = onAccept;
            _onDismiss = onDismiss;
            _acceptKey = acceptKey;
            _dismissKey = dismissKey;
            Visible = true;
        }

        private void Update(float time)
        {
            if (!Visible)
                return;

            if (InputHandler.KeyClicked(_acceptKey, true))
            {
                // Hidden before the callback runs, so a callback that calls ShowNotification again
                // leaves the new notification visible.
                Visible = false;
                _onAccept?.Invoke();
            }
            else if (InputHandler.KeyClicked(_dismissKey, true))
            {
                // Same order as above: hide first, then run the dismiss action.
                Visible = false;
                _onDismiss?.Invoke();
            }
        }
    }
}
