/*
 * Dialog that takes a name for a new settlement on a chosen grid prop and sends a create request
 * to the server, then returns the client to the Spawned state.
 */
using static BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers.EpicControllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels
{
    internal class EpicGuiSettlementCreatePanel : GuiPanel
    {
        /// <summary>
        /// Key that GuiManager uses to hide this panel in Close.
        /// </summary>
        public const           string     Name = "SettlementCreate";
        private GuiInputElement<string> _nameInput;
        private PropGridCellObject      _settlementBase;

        public EpicGuiSettlementCreatePanel()
        {
            CreateElement();
        }

        /// <summary>
        /// Must run before Apply, which reads _settlementBase.
        /// </summary>
        public void InitialFill(PropGridCellObject prop)
        {
            _settlementBase = prop;
        }

        private void CreateElement()
        {
            BackColor        = GuiDefaultStyle.TransparentPanelBackground;
            var layout = new GuiVBoxLayout();
            layout.AddChild(new PanelHeader(Close, 40f, 8f, "Create settlement"));
            layout.AddSeparator(0.5f);
            _nameInput = new GuiInputElement<string>(LayoutDirection.Horizontal,
                                                     "Settlement name: ", "Settlement");
            layout.AddChild(_nameInput);
            layout.AddSeparator(0.5f);
            var hLayout = new GuiHBoxLayout();
            hLayout.AddChild(GuiDefaultStyle.CreateButton("Apply", Apply, 12f, 5f, 1.1f));
            hLayout.AddChild(GuiDefaultStyle.CreateButton("Close", Close, 12f, 5f, 1.1f));
            layout.AddChild(hLayout);
            Layout = layout;
        }

        private void Apply()
        {
            // Sends the prop's grid tile id and the typed name, then closes without waiting for a
            // reply.
            EpicNetworkSettlement.CreateSettlement.SendToServer(PropObjectMapper.GridTileId(_settlementBase), _nameInput.Value);
            Close();
        }

        public override void Close()
        {
            // Apply also ends here, so either path resets the client state before hiding the
            // panel.
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.Spawned;
            BelroTo.Game.GuiManager.HideControl(Name);
        }

        public void Update()
        {
        }
    }
}
