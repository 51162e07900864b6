/*
 * One panel message: its text and colour, plus panel bookkeeping for its first label row, its
 * world-time expiry and the rows it uses; UpdateLabel copies the text and colour onto a label.
 */
namespace BelroTo.Mod
{
    using Sdk.Internals;

    internal class TemporaryMessage
    {
        public string Message { get; set; }
        public GuiColor Color { get; set; }

        public int LineIndex { get; set; }

        public double TimeToRemove { get; set; }

        public int LinesUsed { get; set; }

        public void UpdateLabel(GuiLabel label)
        {
            label.TextColor = Color;
            label.Text = Message;
        }
    }
}
