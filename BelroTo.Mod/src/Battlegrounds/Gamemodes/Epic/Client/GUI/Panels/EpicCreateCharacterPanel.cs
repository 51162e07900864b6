/*
 * Asks the player for a name and sends it to the server as a new character request, then returns
 * to the family list panel. The request is sent and the panel closed at once, without waiting for
 * a server reply.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels
{
    internal class EpicCreateCharacterPanel : GuiPanel
    {
        private static global::BelroTo.Mod.GuiControls.GuiManager GuiManager => global::BelroTo.Mod.BelroTo.Game.GuiManager;
        #region Public fields

        public const string Name = "CreateCharacter";

        #endregion
        
        #region Private fields

        private GuiTextBox _characterName;

        #endregion
        
        #region Constructors
        
        public EpicCreateCharacterPanel()
        {
            CreateElement();
        }

        #endregion
        
        #region Private methods

        private void CreateElement()
        {
            this.BackColor = GuiDefaultStyle.TransparentPanelBackground;

            var vbox = new GuiVBoxLayout();

            vbox.AddChild(new PanelHeader(Close, 40, 10));
            vbox.AddSeparator();

            vbox.AddChild(new GuiLabel { Size = new GuiSize(40,8), TextSize = 3, Text = "Enter character name: " });

            this._characterName = new GuiTextBox("Name") { Size = new GuiSize(40, 8), TextSize = 3 };
            vbox.AddChild(this._characterName);
            vbox.AddSeparator();

            var hbox = new GuiHBoxLayout();
            hbox.AddChild(new GuiButton("Create", Create) { Size = new GuiSize(15, 8), TextSize = 3, BackColor = GuiDefaultStyle.ButtonColor, MouseOverColor = GuiDefaultStyle.ButtonMouseOver, MouseDownColor = GuiDefaultStyle.ButtonMouseDown });
            hbox.AddChild(new GuiButton("Close", Close) { Size = new GuiSize(15, 8), TextSize = 3, BackColor = GuiDefaultStyle.ButtonColor, MouseOverColor = GuiDefaultStyle.ButtonMouseOver, MouseDownColor = GuiDefaultStyle.ButtonMouseDown });
            
            vbox.AddChild(hbox);
            this.Layout = vbox;
        }
        
        /// <summary>
        /// Sends whatever the text box holds, including empty text, and closes whether or not the
        /// server accepts the name.
        /// </summary>
        private void Create()
        {
            var name = this._characterName.Value;
            EpicNetworkFamily.CreateCharacter.SendToServer(name);
            Close();
        }
        
        /// <summary>
        /// Hides this panel and brings the family list back.
        /// </summary>
        public override void Close()
        {
            GuiManager.HideControl(Name);
            GuiManager.ShowControl(EpicFamilyManagementPanel.Name, true);
        }

        #endregion
    }
}
