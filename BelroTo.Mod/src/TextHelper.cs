using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public class TextHelper
    {
        /// <summary>
        /// Gets the color hex code in indices around 57344
        /// </summary>
        public static string GetColor(GuiColor color)
        {
            // The colour value is wrapped in private-use U+E000 markers as uppercase hex with a
            // leading "0", for example 0xFF0000 gives marker, "0FF0000", marker.
            return "\uE000" + "0" + color.Value.ToString("X") + "\uE000";
        }

        public static string GetColor(Sdk.Color color)
        {
            return "\uE000" + "0" + color.Value.ToString("X") + "\uE000";
        }
    }
}
