
/*
 * Base for the faction panels, holding the faction they work on. Close also hides the control
 * named by the subclass's PanelName and sets the client state back to Spawned.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels.Fractions
{
    abstract class EpicFactionPanel : GuiPanel
    {
        protected static global::BelroTo.Mod.GuiControls.GuiManager GuiManager => global::BelroTo.Mod.BelroTo.Game.GuiManager;
        protected abstract string PanelName { get; }

        public EpicFactionInfo FactionInfo { get; set; }
        public override void Close()
        {
            base.Close();
            GuiManager.HideControl(PanelName);
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.Spawned;
        }
    }
}
