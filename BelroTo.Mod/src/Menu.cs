/*
 * Toggles the "mainMenu" control from the keyboard on each battle frame for non-dedicated clients.
 * Escape flips the tracked shown state. F1 and F2 show or hide the control directly without
 * changing that state.
 */
namespace BelroTo.Mod
{
    using global::BelroTo.Sdk.Internals;

    internal class Menu
    {
        public bool menu_shown;
        public AgentAi LogicAgentAi;
        public JoinTeam LogicJoinTeam;
        public Menu()
        {
            if (!Game.IsDedicatedServer)
            {
                BattleEvent.BattleFrameStarted(SelectMenu);
            }
        }

        /// <summary>
        /// Shows the in game menu when ESC is pressed
        /// </summary>
        /// <param name="time">The time since the last frame</param>
        private void SelectMenu(float time)
        {
            if (InputHandler.KeyClicked(KeyCode.Escape, true))
            {
                // menu_shown is only updated by Escape, so after F1 or F2 the next Escape acts on
                // the last state Escape set.
                if (menu_shown)
                {
                    BelroTo.Game.GuiManager.HideControl("mainMenu");
                }
                else
                {
                    BelroTo.Game.GuiManager.ShowControl("mainMenu", true);
                }

                menu_shown = !menu_shown;
            }

            // The return skips the F2 check, so if F1 and F2 are both clicked in one frame the
            // menu stays shown.
            if (InputHandler.KeyClicked(KeyCode.F1, false))
            {
               BelroTo.Game.GuiManager.ShowControl("mainMenu", true);
               return;
            }
            if (InputHandler.KeyClicked(KeyCode.F2, false))
            {
               BelroTo.Game.GuiManager.HideControl("mainMenu");
            }
        }
    }
}
