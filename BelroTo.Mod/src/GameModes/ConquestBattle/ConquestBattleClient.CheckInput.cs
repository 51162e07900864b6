/*
 * Handles the client's keyboard shortcuts each battle frame, once the constructor has registered
 * this method as a frame callback. The Initialized guard keeps it idle until InitialSyncFinished
 * has set up the strategic map and opened the menu.
 */
using BelroTo.Mod.GameModes.ConquestBattle.Client.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.ConquestBattle
{
    internal partial class ConquestBattleClient
    {
        void CheckInput(float time)
        {
            if (!Initialized) return;
            if (InputHandler.KeyClicked(KeyCode.Escape))
            {
                // Escape toggles the menu; when it closes, the strategic map goes back to spawned
                // mode.
                Menu.Visible = !Menu.Visible;
                if (!Menu.Visible)
                    StrategicMap.SwitchToSpawnedMode();
            }

            // F1, F2 and F3 are checked separately, so several keys clicked in one frame each call
            // Menu.Show in this order.
            if (InputHandler.KeyClicked(KeyCode.F1))
            {
                Menu.Show(MenuAction.Score);
                
            }
            if (InputHandler.KeyClicked(KeyCode.F2))
            {
                Menu.Show(MenuAction.Spawn);
            }
            if (InputHandler.KeyClicked(KeyCode.F3))
            {
                Menu.Show(MenuAction.Squad);
            }

            // The chat keys open their panel once per press, and not while a text box takes the
            // typing; the squad chat's combination opens the squad chat alone.
            bool typing = GuiTextBox.ActiveGuiTextBox != null;
            bool squadKeys = InputHandler.KeyDown(KeyCode.AltRight) && InputHandler.KeyDown(KeyCode.ControlRight);
            if (!typing && InputHandler.KeyClicked(KeyCode.Enter) && squadKeys)
            {
                BelroTo.Game.GuiManager.ShowControl("SquadChatPanel");
            }

            // T is checked independently of the Enter keys, so T and Enter clicked in the same
            // frame open two chat panels.
            if (!typing && InputHandler.KeyClicked(KeyCode.T))
            {
                BelroTo.Game.GuiManager.ShowControl("TeamChatPanel");
            }
            if (!typing && InputHandler.KeyClicked(KeyCode.Enter) && !squadKeys)
            {
                BelroTo.Game.GuiManager.ShowControl("AllChatPanel");
            }
        }
    }
}
