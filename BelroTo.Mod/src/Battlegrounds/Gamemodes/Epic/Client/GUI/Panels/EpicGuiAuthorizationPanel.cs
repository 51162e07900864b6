
/*
 * Builds a login-or-register panel with a header, two text boxes and Login and Register buttons.
 * Both buttons read the current text of the two boxes and pass it, login first, to the matching
 * call on the client controller singleton. The text boxes are created while the body layout is
 * built, and the panel's layout is set from that.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels
{
    class EpicGuiAuthorizationPanel : GuiPanel
    {
        public const string Name = "AuthorizationPanel";
        /// <summary>
        /// Assigned only in CreateBodyLayout, which the constructor calls, so they exist before any
        /// button callback can read them.
        /// </summary>
        private GuiTextBox _login;
        private GuiTextBox _password;

        public EpicGuiAuthorizationPanel()
        {
            BackColor = new GuiColor(0x88D3D3D3u);

            GuiVBoxLayout layout = new GuiVBoxLayout();
            layout.AddChild(new PanelHeader(Close, 20f, 10f, "Login or register", null));
            layout.AddSeparator();
            // Building the body here is what creates the text box fields; the buttons read them
            // later through their callbacks.
            layout.AddChild(CreateBodyLayout());

            Layout = layout;
        }
        private void Close()
        {
        }

        private void Register()
        {
            // Sends whatever text the boxes hold at click time, including their initial text if it
            // was never edited.
            EpicClientController.Self.RegisterClient(_login.Value, _password.Value);
        }

        private void Login()
        {
            EpicClientController.Self.LoginClient(_login.Value, _password.Value);
        }

        private GuiVBoxLayout CreateBodyLayout()
        {
            GuiVBoxLayout layout = new GuiVBoxLayout();

            _login = new GuiTextBox("TestPlayer")
            {
                TextSize = 10f,
                Size = new GuiSize(50f, 8f)
            };

            _password = new GuiTextBox("Password")
            {
                TextSize = 10f,
                Size = new GuiSize(50f, 8f)
            };
            layout.AddChild(_login);
            layout.AddSeparator();
            layout.AddChild(_password);
            layout.AddSeparator();

            // Login is right-aligned and Register left-aligned, so the two buttons sit toward each
            // other across the separator between them.
            GuiHBoxLayout actionButtons = new GuiHBoxLayout();
            actionButtons.AddChild(new GuiButton("Login", Login)
            {
                TextSize = 5f,
                Size = new GuiSize(10f, 10f),
                HorizontalAlignment = GuiHorizontalAlignment.Right
            });
            actionButtons.AddSeparator();
            actionButtons.AddChild(new GuiButton("Register", Register)
            {
                TextSize = 5f,
                Size = new GuiSize(10f, 10f),
                HorizontalAlignment = GuiHorizontalAlignment.Left
            });
            layout.AddChild(actionButtons);
            return layout;
        }
    }
}
