/*
 * Lists the player's family characters, each with name, status, an Activate/Deactivate toggle and
 * an Options button that opens the character management panel. InitialFill draws the local family
 * list and then asks the server to start family management. SwitchStatus changes the active
 * character both locally and on the server and sets the client state to NotSpawned. The Create new
 * button leads to the create character panel, and both that panel and character management return
 * here when they close.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels
{
    internal class EpicFamilyManagementPanel : GuiPanel
    {
        private static global::BelroTo.Mod.GuiControls.GuiManager GuiManager => global::BelroTo.Mod.BelroTo.Game.GuiManager;
        #region Public fields
        
        public const string Name = "FamilyManagement";
        
        #endregion
        
        #region Private fields

        private GuiVBoxLayout               _charList;
        private GuiButton                   _closeButton;
        private GuiButton                   _createNewButton;
        
        #endregion
        
        #region Constructors
        
        public EpicFamilyManagementPanel()
        {
            CreateElement();
        }
        
        #endregion

        #region Public methods
        
        /// <summary>
        /// Draws from local data first, then notifies the server.
        /// </summary>
        public void InitialFill()
        {
            Update();
            EpicNetworkFamily.StartFamilyManagement.SendToServer();
        }

        /// <summary>
        /// Rebuilds every row from EpicClientController.Self.MyPlayer.Family; each lambda captures
        /// its own iteration's character, so each button acts on its row.
        /// </summary>
        public void Update()
        {
            this._charList.Clear();

            foreach (var character in EpicClientController.Self.MyPlayer.Family)
            {
                var characterEntryLayout = new GuiHBoxLayout();
                
                characterEntryLayout.AddChild(CreateCharLabel(character.Name));
                // An AI-controlled character with a current task shows that task; otherwise the
                // control state name is shown.
                characterEntryLayout.AddChild(CreateCharLabel(character.ControlledState == ControlledState.Ai && character.CurrentAiTask != null
                    ? character.CurrentAiTask.ToString()
                    : character.ControlledState.ToString()));
                characterEntryLayout.AddChild(CreateCharButton(character.IsActive() ? "Deactivate" : "Activate", () => SwitchStatus(character)));
                characterEntryLayout.AddChild(CreateCharButton("Options", () => OpenOptions(character)));

                this._charList.AddChild(characterEntryLayout);
            }
        }

        private GuiLabel CreateCharLabel(string text)
        {
            var label = new GuiLabel();
            label.Text = text;
            SetCharElementProperties(label);

            return label;
        }
        
        private GuiButton CreateCharButton(string text, System.Action action)
        {
            var button = new GuiButton(text, action);
            SetCharButtonProperties(button);

            return button;
        }
        
        private void SetCharElementProperties(GuiLabel label)
        {
            label.Size  = new GuiSize(15, 4);
            label.TextSize = 1.5f;
        }
        
        /// <summary>
        /// GuiButton is passed where a GuiLabel is expected, so buttons get the same 15x4 size and
        /// 1.5 text size as labels, plus button colours.
        /// </summary>
        private void SetCharButtonProperties(GuiButton button)
        {
            SetCharElementProperties(button);
            button.BackColor = GuiDefaultStyle.ButtonColor;
            button.MouseOverColor = GuiDefaultStyle.ButtonMouseOver;
            button.MouseDownColor = GuiDefaultStyle.ButtonMouseDown;
        }

        #endregion
        
        #region Private methods

        /// <summary>
        /// The current character, if any, is set back to AI control before either branch, so the
        /// previous character goes back to AI control whether the click deactivates it or switches
        /// to another one.
        /// </summary>
        private void SwitchStatus(EpicCharacter character)
        {
            if (EpicClientController.Self.MyCharacter != null)
            {
                EpicClientController.Self.MyCharacter.ControlledState = ControlledState.Ai;
            }

            // Deactivation: the server is sent 0 instead of an id, no character is kept locally,
            // and the panel stays open with redrawn rows.
            if (character.IsActive() && EpicClientController.Self.MyCharacter != null)
            {
                EpicNetworkFamily.SetActiveCharacter.SendToServer(0L);
                EpicClientController.Self.MyCharacter = null;
                Update();
            }
            else
            {
                // Activation: the server and local state get the new character under player
                // control; Close then hides the panel because a character is now set.
                EpicNetworkFamily.SetActiveCharacter.SendToServer(character.Id);
                EpicClientController.Self.MyCharacter = character;
                character.ControlledState = ControlledState.Player;
                Close();
            }

            // Runs in both branches, so any switch leaves the client not spawned.
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.NotSpawned;
        }
        
        private void OpenOptions(EpicCharacter character)
        {
            GuiManager.HideControl(Name);
            ((EpicCharacterManagementPanel)GuiManager.GetControl(EpicCharacterManagementPanel.Name)).InitialFill(character);
            GuiManager.ShowControl(EpicCharacterManagementPanel.Name, true);
        }

        private void CreateElement()
        {
            this.BackColor = GuiDefaultStyle.TransparentPanelBackground;

            var vbox = new GuiVBoxLayout();

            vbox.AddChild(new PanelHeader(Close, 60, 10));
            vbox.AddChild(CreateCharList());

            this._createNewButton = CreateButton("Create new", CreateNew);
            this._closeButton = CreateButton("Close", Close);
            var buttonLayout = new GuiHBoxLayout();
            buttonLayout.AddChild(this._createNewButton);
            buttonLayout.AddChild(this._closeButton);

            vbox.AddChild(buttonLayout);
            this.Layout = vbox;
        }

        private GuiButton CreateButton(string label, System.Action action)
        {
            return new GuiButton(label, action) { BackColor = GuiDefaultStyle.ButtonColor, MouseOverColor = GuiDefaultStyle.ButtonMouseOver, MouseDownColor = GuiDefaultStyle.ButtonMouseDown, Size = new GuiSize(25, 5), TextSize = 2 };
        }

        /// <summary>
        /// Stores the list so Update can clear and refill it.
        /// </summary>
        private GuiVBoxLayout CreateCharList()
        {
            this._charList = new GuiVBoxLayout() { };
            return this._charList;
        }

        private void CreateNew()
        {
            GuiManager.HideControl(Name);
            GuiManager.ShowControl(EpicCreateCharacterPanel.Name, true);
        }
        
        /// <summary>
        /// The panel hides only when a character is active; with none, both close buttons and the
        /// header leave it open.
        /// </summary>
        public override void Close()
        {
            if (EpicClientController.Self.MyCharacter != null)
            {
                GuiManager.HideControl(Name);
            }
        }

        #endregion
    }
}
