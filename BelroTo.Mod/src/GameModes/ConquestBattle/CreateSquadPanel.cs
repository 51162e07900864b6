using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.GameModes.ConquestBattle
{
    /// <summary>
    /// Create squad form
    /// </summary>
    internal class CreateSquadPanel : GuiPanel
    {
        /// <summary>
        /// Input name of squad
        /// </summary>
        private GuiInputElement<string> _nameInput;

        /// <summary>
        /// Constructor
        /// </summary>
        public CreateSquadPanel()
        {
            // The layout is built once here; the name input keeps its text between openings
            // because the panel is not rebuilt.
            CreateElement();
        }

        /// <summary>
        /// Create sruct of panel and whole childs
        /// </summary>
        private void CreateElement()
        {
            BackColor = GuiDefaultStyle.TransparentPanelBackground;
            var vlayout = new GuiVBoxLayout();
            vlayout.AddChild(new PanelHeader(Close, 40, 8, "Create squad"));
            vlayout.AddSeparator(0.5f);

            //Name input
            _nameInput = new GuiInputElement<string>(LayoutDirection.Horizontal, "ConquestSquad name: ", "");
            vlayout.AddChild(_nameInput);

            //Separator
            vlayout.AddSeparator(0.5f);

            //Buttons subpanel
            var buttons = new GuiHBoxLayout();
            buttons.AddChild(GuiDefaultStyle.CreateButton("Apply", Apply));
            buttons.AddChild(GuiDefaultStyle.CreateButton("Close", Close));
            vlayout.AddChild(buttons);

            //Add to layout
            Layout = vlayout;
        }


        /// <summary>
        /// Try create squad
        /// </summary>
        private void Apply()
        {
            // Only an exact empty string is rejected; a name of spaces passes and goes to the
            // server as typed.
            if (_nameInput.Value == string.Empty)
            {
                Game.Message("Please type squad name");
                return;
            }

            // The request is sent without waiting for a reply, so the actions panel refresh below
            // may still see the player outside any squad.
            ConquestBattleNetworkSquads.CreateSquadRequest.SendToServer(_nameInput.Value, false);
            // The actions panel is looked up by the name "strategicMapPanel"; renaming that
            // control breaks this refresh.
            BelroTo.Game.GuiManager.GetControl<StrategicMapActionsPanel>("strategicMapPanel").Update();
            Close();
        }
    }
}
