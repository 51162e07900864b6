/*
 * Update runs on each battle frame, registered in the constructor, and toggles one Scoreboard
 * control that was added hidden to the client's GUI.
 */
using BelroTo.Mod.Gui1.Controls.Hud;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.GameModes.ConquestBattle
{
    /// <summary>
    /// Shows the scoreboard of both conquest teams in the battle GUI while the scoreboard key is
    /// held; the wheel scrolls it.
    /// </summary>
    internal class ConquestBattleScoreboard
    {
        private readonly Scoreboard _scoreboard;

        public ConquestBattleScoreboard()
        {
            _scoreboard = new Scoreboard { Visible = false };
            // Client must already exist, so this can only be built on a connected client.
            global::BelroTo.Mod.BelroTo.ConquestBattle.Client.Gui.Add(_scoreboard);
            BattleEvent.BattleFrameStarted(Update, true);
        }

        private void Update(float time)
        {
            if (MappedInputHandler.KeyDown(MappedInputKey.Scoreboard, true))
            {
                // The data is taken only when the board opens, so it shows the teams as they were
                // at that moment until the key is released and pressed again.
                if (!_scoreboard.Visible)
                {
                    _scoreboard.DataSource = ScoreboardModel.CreateFrom(global::BelroTo.Mod.BelroTo.ConquestBattle.ConquestTeams);
                    _scoreboard.Visible = true;
                }
                if (InputHandler.MouseDelta.Z != 0)
                    _scoreboard.Scroll(InputHandler.MouseDelta.Z);
            }
            else if (_scoreboard.Visible)
            {
                _scoreboard.Visible = false;
            }
        }
    }
}
