/*
 * Game mode named MainMenu that installs a new camera when its battle starts.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod;

internal class MainMenuGameMode : Gamemode
{
    public MainMenuGameMode()
    {
        Name = "MainMenu";
    }

    public override void Battle_Started()
    {
        base.Battle_Started();
        LogicCamera = new Camera(false);
    }
}
