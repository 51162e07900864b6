/*
 * Shows how far a timed action has run: the bar spans its start and end time, and each Update
 * moves it to the current world time.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels
{
    class DurableActionProgressBar : GuiProgressBar
    {
        public const string Name = "ActionProgressBar";

        public DurableActionProgressBar(double startTime, double endTime) : base(null, false)
        {
            Minimum = (float) startTime;
            Maximum = (float) endTime;
            Size = new GuiSize(30f, 3f);
            Position = new GuiPoint(35f, 20f);
            BackColor = GuiColor.Black;
            BarColor = GuiColor.Orange;
        }

        public void Update()
        {
            // The value is clamped by nothing here, so before startTime or after endTime it lies
            // outside the bar's range.
            Value = (float)World.Time;
        }
    }
}
