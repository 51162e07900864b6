/*
 * Shows the team scoreboard while the scoreboard key is held, or continuously when
 * PermanentlyVisible is set. The constructor creates a hidden Scoreboard control, adds it to the
 * GUI and subscribes a per-frame handler. That handler rebuilds the data source from active teams.
 * While the board is shown, it enables the mouse and disables attacks and kill messages, and it
 * restores them when the board is hidden.
 */
using System.Linq;
using BelroTo.Mod.Gui1.Controls.Hud;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk;

namespace BelroTo.Mod
{
    class GenericScoreboard
    {
        private bool _permanentlyVisible;

        public bool PermanentlyVisible
        {
            get => _permanentlyVisible;
            // Setting true makes the inner background transparent; setting false does not restore
            // the previous color.
            set
            {
                if(value)
                {
                    _scoreboardScreen.Inner.BackColor = Color.Transparent;
                }

                _permanentlyVisible = value;
            }
        }

        private Scoreboard _scoreboardScreen;
        public Scoreboard ScoreboardScreen => _scoreboardScreen;
        private ScoreboardModel _model;

        public GenericScoreboard()
        {
            _model = new ScoreboardModel();

            _scoreboardScreen = new Scoreboard
            {
                Visible = false
            };

            BelroTo.Game.NewGui.Add(_scoreboardScreen);

            BattleEvent.BattleFrameStarted(UpdateGenericScoreboard, true);
        }

        /// <summary>
        /// One-shot display; unlike the frame handler it does not enable the mouse, disable attacks
        /// or hide kill messages.
        /// </summary>
        public void UpdateAndShowScoreboard()
        {
            _scoreboardScreen.DataSource = ScoreboardModel.CreateFrom(BelroTo.Game.Teams.Where(team => team.Active));
            _scoreboardScreen.Visible = true;
        }

        private void UpdateGenericScoreboard(float time)
        {
            // Opens on a key click while hidden; when PermanentlyVisible is true, this branch runs
            // every frame, so data is rebuilt each frame and the hide branch is never reached.
            if ((MappedInputHandler.KeyClicked(MappedInputKey.Scoreboard, true) && !_scoreboardScreen.Visible) ||
                PermanentlyVisible)
            {
                _scoreboardScreen.DataSource = ScoreboardModel.CreateFrom(BelroTo.Game.Teams.Where(team => team.Active));
                _scoreboardScreen.Visible = true;
                BelroTo.Game.NewGui.MouseEnabled = true;
                PlayerControl.EnableAttacks = false;
                BelroTo.Game.KillMessagesManager?.Disable();
            }

            else if (!MappedInputHandler.KeyDown(MappedInputKey.Scoreboard, true) && _scoreboardScreen.Visible)
            {
                // Reached once the key is no longer held.
                _scoreboardScreen.Visible = false;

                // With chat active the mouse stays enabled and attacks stay disabled, and the
                // scroll step below is skipped this frame.
                if (BelroTo.Game.IngameChatModular != null && BelroTo.Game.IngameChatModular.Activated)
                    return;

                BelroTo.Game.NewGui.MouseEnabled = false;
                PlayerControl.EnableAttacks = true;
                BelroTo.Game.KillMessagesManager?.Enable();
            }
            // Mouse wheel delta (Z) scrolls the board only while it is shown.
            if (_scoreboardScreen.Visible && InputHandler.MouseDelta.Z != 0)
                _scoreboardScreen.Scroll(InputHandler.MouseDelta.Z);
        }
    }
}
