using BelroTo.Mod.GameModes.ConquestBattle.Client.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.ConquestBattle
{
    internal partial class ConquestBattleClient
    {
        void CheckInput(float time)
        {
            // Menu and StrategicMap are not usable until InitialSyncFinished has run.
            if (!Initialized) return;
            if (InputHandler.KeyClicked(KeyCode.Escape))
            {
                Menu.Visible = !Menu.Visible;
                // Closing the menu returns the player to spawned mode.
                if (!Menu.Visible)
                    StrategicMap.SwitchToSpawnedMode();
            }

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

            // Enter is also checked on its own below, so this combination opens the all-chat panel
            // as well as the squad chat.
            if (InputHandler.KeyDown(KeyCode.Enter) && InputHandler.KeyDown(KeyCode.AltRight) &&
                InputHandler.KeyDown(KeyCode.ControlRight))
            {
                BelroTo.Game.GuiManager.ShowControl("SquadChatPanel");
            }

            // KeyDown fires on every frame the key is held, unlike the KeyClicked checks above.
            if (InputHandler.KeyDown(KeyCode.T))
            {
                BelroTo.Game.GuiManager.ShowControl("TeamChatPanel");
            }
            if (InputHandler.KeyDown(KeyCode.Enter))
            {
                BelroTo.Game.GuiManager.ShowControl("AllChatPanel");
            }
        }
    }
}
