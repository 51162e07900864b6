/*
 * Packs a colour into one 32-bit number, with alpha in the top byte, then red, green and blue. It
 * can be built from a raw uint or int, a GuiNamedColor member or four separate bytes. The static
 * fields give ready-made values for the named colours, and Colors builds a list from the values of
 * GuiNamedColor. Equality, inequality, Equals and GetHashCode all go through Value alone, so two
 * colours made in different ways are equal whenever their packed numbers match, and they behave
 * consistently as dictionary keys.
 */
using System;
using System.Collections.Generic;

namespace BelroTo.Mod
{
    /// <summary>
    /// Colour of the Gui toolkit, held as 0xAARRGGBB in Value (the form widget tints take).
    /// </summary>
    public struct GuiColor
    {
        public readonly uint Value;

        public GuiColor(uint value)
        {
            Value = value;
        }

        /// <summary>
        /// Reinterprets the int's bits: in the default unchecked context a negative number such as
        /// -1 becomes 0xFFFFFFFF.
        /// </summary>
        public GuiColor(int value)
        {
            Value = (uint) value;
        }

        /// <summary>
        /// The enum member's underlying number is used directly as the packed value, so it is read
        /// in the same 0xAARRGGBB layout.
        /// </summary>
        public GuiColor(GuiNamedColor color)
        {
            Value = (uint) color;
        }

        /// <summary>
        /// Each byte is widened to uint before shifting, so an alpha of 0x80 or more stays a plain
        /// high bit instead of passing through a signed int. For example, a=0x80, r=0x10, g=0x20
        /// and b=0x30 give 0x80102030.
        /// </summary>
        public GuiColor(byte a, byte r, byte g, byte b)
        {
            Value = (uint) a << 24 | (uint) r << 16 | (uint) g << 8 | b;
        }

        /// <summary>
        /// Each of these fields is built once, from the GuiNamedColor member of the same name, and
        /// then shared by every reader.
        /// </summary>
        public static readonly GuiColor AliceBlue = new GuiColor(GuiNamedColor.AliceBlue);
        public static readonly GuiColor Aquamarine = new GuiColor(GuiNamedColor.Aquamarine);
        public static readonly GuiColor Beige = new GuiColor(GuiNamedColor.Beige);
        public static readonly GuiColor Black = new GuiColor(GuiNamedColor.Black);
        public static readonly GuiColor Blue = new GuiColor(GuiNamedColor.Blue);
        public static readonly GuiColor Brown = new GuiColor(GuiNamedColor.Brown);
        public static readonly GuiColor DarkBlue = new GuiColor(GuiNamedColor.DarkBlue);
        public static readonly GuiColor DarkGray = new GuiColor(GuiNamedColor.DarkGray);
        public static readonly GuiColor DarkGreen = new GuiColor(GuiNamedColor.DarkGreen);
        public static readonly GuiColor DarkMagenta = new GuiColor(GuiNamedColor.DarkMagenta);
        public static readonly GuiColor DarkOliveGreen = new GuiColor(GuiNamedColor.DarkOliveGreen);
        public static readonly GuiColor DarkOrange = new GuiColor(GuiNamedColor.DarkOrange);
        public static readonly GuiColor DarkRed = new GuiColor(GuiNamedColor.DarkRed);
        public static readonly GuiColor DarkSlateGray = new GuiColor(GuiNamedColor.DarkSlateGray);
        public static readonly GuiColor DimGray = new GuiColor(GuiNamedColor.DimGray);
        public static readonly GuiColor Gold = new GuiColor(GuiNamedColor.Gold);
        public static readonly GuiColor Goldenrod = new GuiColor(GuiNamedColor.Goldenrod);
        public static readonly GuiColor Gray = new GuiColor(GuiNamedColor.Gray);
        public static readonly GuiColor Green = new GuiColor(GuiNamedColor.Green);
        public static readonly GuiColor GreenYellow = new GuiColor(GuiNamedColor.GreenYellow);
        public static readonly GuiColor Honeydew = new GuiColor(GuiNamedColor.Honeydew);
        public static readonly GuiColor LightBlue = new GuiColor(GuiNamedColor.LightBlue);
        public static readonly GuiColor LightCyan = new GuiColor(GuiNamedColor.LightCyan);
        public static readonly GuiColor LightGray = new GuiColor(GuiNamedColor.LightGray);
        public static readonly GuiColor LightGreen = new GuiColor(GuiNamedColor.LightGreen);
        public static readonly GuiColor LightSalmon = new GuiColor(GuiNamedColor.LightSalmon);
        public static readonly GuiColor LightSeaGreen = new GuiColor(GuiNamedColor.LightSeaGreen);
        public static readonly GuiColor LightSkyBlue = new GuiColor(GuiNamedColor.LightSkyBlue);
        public static readonly GuiColor LightSlateGray = new GuiColor(GuiNamedColor.LightSlateGray);
        public static readonly GuiColor LightYellow = new GuiColor(GuiNamedColor.LightYellow);
        public static readonly GuiColor MediumPurple = new GuiColor(GuiNamedColor.MediumPurple);
        public static readonly GuiColor OliveDrab = new GuiColor(GuiNamedColor.OliveDrab);
        public static readonly GuiColor Orange = new GuiColor(GuiNamedColor.Orange);
        public static readonly GuiColor OrangeRed = new GuiColor(GuiNamedColor.OrangeRed);
        public static readonly GuiColor PaleVioletRed = new GuiColor(GuiNamedColor.PaleVioletRed);
        public static readonly GuiColor Purple = new GuiColor(GuiNamedColor.Purple);
        public static readonly GuiColor Red = new GuiColor(GuiNamedColor.Red);
        public static readonly GuiColor Salmon = new GuiColor(GuiNamedColor.Salmon);
        public static readonly GuiColor Transparent = new GuiColor(GuiNamedColor.Transparent);
        public static readonly GuiColor White = new GuiColor(GuiNamedColor.White);
        public static readonly GuiColor WhiteSmoke = new GuiColor(GuiNamedColor.WhiteSmoke);
        public static readonly GuiColor Yellow = new GuiColor(GuiNamedColor.Yellow);
        public static readonly GuiColor YellowGreen = new GuiColor(GuiNamedColor.YellowGreen);

        /// <summary>
        /// Every named colour, e.g. to pick one at random for a debug drawing.
        /// </summary>
        public static List<GuiColor> Colors
        {
            // Builds a new list on every read, so a caller can change it without affecting other
            // callers. The order is the one Enum.GetValues returns, which is the sorted order of
            // the underlying values.
            get
            {
                var colors = new List<GuiColor>();
                foreach (GuiNamedColor color in Enum.GetValues(typeof(GuiNamedColor)))
                {
                    colors.Add(new GuiColor(color));
                }
                return colors;
            }
        }

        public static bool operator ==(GuiColor a, GuiColor b)
        {
            return a.Value == b.Value;
        }

        public static bool operator !=(GuiColor a, GuiColor b)
        {
            return a.Value != b.Value;
        }

        public override bool Equals(object obj)
        {
            // Only a boxed GuiColor can match; any other object, null included, gives false.
            return obj is GuiColor && ((GuiColor) obj).Value == Value;
        }

        public override int GetHashCode()
        {
            // Hashes Value, the same number that equality compares, so equal colours always get
            // equal hashes.
            return Value.GetHashCode();
        }
    }
}
