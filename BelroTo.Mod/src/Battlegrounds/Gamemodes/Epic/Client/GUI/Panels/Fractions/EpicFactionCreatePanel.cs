/*
 * Asks the user for a faction name and posts a create request to the master server. The creator is
 * the current player. Then the panel closes and the FactionList panel is shown with the player's
 * current faction.
 */
using System;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels.Fractions
{
    internal class EpicFactionCreatePanel : EpicFactionPanel
    {
        #region ELEMENTS

        public const string Name = "FactionCreate";
        protected override string PanelName => Name;

        #endregion

        #region FIELDS

        private GuiInputElement<string> _nameInput;

        #endregion

        public EpicFactionCreatePanel()
        {
            CreateElement();
        }

        private void CreateElement()
        {
            BackColor = GuiDefaultStyle.TransparentPanelBackground;
            GuiVBoxLayout mainLayout = new GuiVBoxLayout();
            mainLayout.AddChild(new GuiLabel {Text = "Create Faction", Size = new GuiSize(15, 5), TextSize = 1.5f});
            _nameInput = new GuiInputElement<string>(LayoutDirection.Horizontal, "Faction name: ", "");
            mainLayout.AddChild(_nameInput);
            mainLayout.AddSeparator(0.5f);
            GuiHBoxLayout exitLayout = new GuiHBoxLayout();
            exitLayout.AddChild(GuiDefaultStyle.CreateButton("Create", Create, 12, 5, 1.1f));
            exitLayout.AddChild(GuiDefaultStyle.CreateButton("Close", Close, 12, 5, 1.1f));
            mainLayout.AddChild(exitLayout);
            Layout = mainLayout;
        }

        private void Create()
        {
            Close();
            int playerId = EpicClientController.Self.MyPlayer.Id;
            // The name is escaped so that spaces, '&' or '=' do not break the query string. A null
            // input is sent as an empty name.
            My.MasterServer.Post("Api/Faction/CreateFaction?name=" + Uri.EscapeDataString(_nameInput.Value ?? "") +
                                 "&playerId=" + playerId);
            // The list panel's FactionInfo is set before it is shown. The value is read right
            // after the post, without waiting for a reply.
            GuiManager.GetControl<EpicFactionListPanel>("FactionList").FactionInfo =
                EpicClientController.Self.MyPlayer.Faction;
            GuiManager.ShowControl("FactionList");
        }
    }
}
