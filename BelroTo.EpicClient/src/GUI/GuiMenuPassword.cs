/*
 * Shows a passphrase editor in an always-visible panel. The text box starts with the player's
 * current troop passphrase, and OK hands the edited text to SetTroopPassphrase through the box's
 * Execute and closes the menu. Cancel closes the menu without saving.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui
{
    class GuiMenuPassword : TheEpicGuiPanel
    {
        private TheEpicTextBox _sendNewPassword;

        public GuiMenuPassword()
        {
            Padding = new global::BelroTo.Sdk.Gui.Padding(0, 10, 0, 10);
            Children.Add(new TheEpicPanel(() => true,
                new TheEpicHeader("Passphrase"),
                TheEpicGuiLine.GetLineElement(new TheEpicLabel("Set a Passphrase to share with friends, allowing them to join battles on your side")
                {
                    TextSizing = Sdk.Internals.TextSizing.FitHeight
                }),
                TheEpicGuiLine.GetLine2Elements(0.5f, 0.5f,
                    new TheEpicLabel("My Passphrase:"), _sendNewPassword = new TheEpicTextBox(TheEpic.Self.Data.MyEpicPlayer.TroopPassPhrase, TheEpic.Self.Data.SetTroopPassphrase)),
                TheEpicGuiLine.GetLine2Elements(0.5f, 0.5f,
                    new TheEpicButton("OK", OKButton), new TheEpicButton("Cancel", CancelButton))
                ));

            Recreate();
        }

        private bool CancelButton(bool execute, object data)
        {
            // When called with execute false, the handler only answers true and does nothing.
            if (!execute) return true;
            TheEpic.Self.GuiWindow.ChangeMenu(null);
            return true;
        }
        private bool OKButton(bool execute, object data)
        {
            if (!execute) return true;

            // Saving happens only here; closing the menu alone, as Cancel does, discards the edit.
            _sendNewPassword.Execute();
            TheEpic.Self.GuiWindow.ChangeMenu(null);

            return true;
        }


        public override void Recreate()
        {
            // Sizes the panel to its content, then refreshes the dock layout and redraws.
            this.AutoSize(false);
            OnDockChanged();
            this.Invalidate(true);
        }

        public override void Destroy()
        {

        }
    }
}
