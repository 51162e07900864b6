/*
 * Shows the time left before the battle ends in a single label, as two-digit "mm : ss", recomputed
 * on each UpdateData call.
 */
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using static BelroTo.Sdk.Internals.Network.Client;

namespace BelroTo.Mod.GameModes.ConquestBattle.Client.Gui
{
    class HudStatus : Panel
    {
        Label _timeLeft;

        public HudStatus()
        {
            _timeLeft = new Label
            {
                Size = new Size(100, 20),
                Anchor = AnchorStyle.Top | AnchorStyle.Bottom | AnchorStyle.Left | AnchorStyle.Right
            };

            Children.Add(_timeLeft);
            Size = new Size(100, 20);
        }

        public void UpdateData(long battleEndsOn)
        {
            // Despite its name, minutes holds battleEndsOn minus Engine.Time. Dividing by 60 gives
            // the minutes and the remainder gives the seconds, so 125 shows "02 : 05".
            int minutes = (int)(battleEndsOn - Engine.Time);

            _timeLeft.Text = $"{minutes / 60:00} : {minutes % 60:00}";
        }
    }
}
