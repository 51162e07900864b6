/*
 * Shows a small top-right panel telling a party member that their party is searching for a battle.
 * OnSquadModelChanged decides its visibility from the squad state, and a click on the "Leave
 * party" label is forwarded to subscribers of LeaveSquadButtonPressed.
 */
using BelroTo.Common;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    class SquadMatchmakingPopupControl : Panel
    {
        Label _button;
        public event VoidEventHandler LeaveSquadButtonPressed;

        public SquadMatchmakingPopupControl()
        {
            Size = new Size(250, 100);
            ControlStyle = Appearances.WindowThinBorderWithMinShadow;
            Anchor = AnchorStyle.Top | AnchorStyle.Right;

            Label text = new Label
            {
                Size = new Size(250, 40),
                Text = "Party is looking for battle",
                Dock = DockStyle.Top,
                ForeColor = Color.White
            };

            // The label starts hidden, and this class never changes its Visible.
            _button = new Label(Appearances.HudButtonSmall)
            {
                Size = new Size(250, 40),
                Dock = DockStyle.Top,
                Text = "Leave party",
                Visible = false
            };
            // The click handler only re-raises the click as the panel's own event.
            _button.Click += LeaveSquadButton;

            Children.Add(text, _button);
        }

        public void OnSquadModelChanged(SquadModel model)
        {
            // With no squad at all, the panel is hidden.
            if (model.Squad == null)
            {
                Visible = false;
            }
            else
            {
                // Shows the popup only while a non-leader's party is looking for battle.
                Visible = !model.Squad.PlayerIsLeader && model.Squad.LookingForBattle;
            }
        }

        private void LeaveSquadButton(Control sender)
        {
            // With no subscribers, the click does nothing.
            LeaveSquadButtonPressed?.Invoke();
        }
    }
}
