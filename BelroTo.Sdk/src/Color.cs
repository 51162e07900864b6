using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Sdk
{
    /// <summary>
    /// A 32-bit ARGB colour. Value packs it as 0xAARRGGBB, the form the engine takes for tints and
    /// text colours.
    /// </summary>
    public struct Color
    {
        private static readonly Random _random = new Random();

        public Color(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        /// <summary>
        /// An opaque colour.
        /// </summary>
        public Color(byte r, byte g, byte b)
            : this(255, r, g, b)
        {
        }

        public Color(uint value)
            : this((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value)
        {
        }

        /// <summary>
        /// The same as the uint form, for int literals such as 0x00FFFFFF.
        /// </summary>
        public Color(int value)
            : this((uint)value)
        {
        }

        public Color(NamedColor color)
            : this((uint)color)
        {
        }

        public Color(NamedColor color, byte alpha)
            : this((uint)color)
        {
            A = alpha;
        }

        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public uint Value
        {
            get { return ((uint)A << 24) | ((uint)R << 16) | ((uint)G << 8) | B; }
        }

        public static bool operator ==(Color a, Color b)
        {
            return a.Value == b.Value;
        }

        public static bool operator !=(Color a, Color b)
        {
            return !(a == b);
        }

        public uint ToUnsignedInteger()
        {
            return Value;
        }

        /// <summary>
        /// The same colour with the given alpha.
        /// </summary>
        public Color Alpha(byte alpha)
        {
            return new Color(alpha, R, G, B);
        }

        /// <summary>
        /// The same colour with an alpha given as a fraction; 0.5 gives 127, values outside 0..1 are
        /// clamped.
        /// </summary>
        public Color Alpha(float alpha)
        {
            return Alpha((byte)(Math.Min(Math.Max(alpha, 0f), 1f) * 255));
        }

        /// <summary>
        /// Blends each channel towards the other colour; t = 0 gives this colour, t = 1 the other.
        /// </summary>
        public Color Lerp(Color to, float t)
        {
            return new Color(LerpChannel(A, to.A, t), LerpChannel(R, to.R, t), LerpChannel(G, to.G, t), LerpChannel(B, to.B, t));
        }

        /// <summary>
        /// Blends each channel towards the other colour by its own amount.
        /// </summary>
        public Color Lerp(Color to, float tA, float tR, float tG, float tB)
        {
            return new Color(LerpChannel(A, to.A, tA), LerpChannel(R, to.R, tR), LerpChannel(G, to.G, tG), LerpChannel(B, to.B, tB));
        }

        private static byte LerpChannel(byte from, byte to, float t)
        {
            return (byte)Math.Min(Math.Max(Math.Round(from + (to - from) * t), 0), 255);
        }

        /// <summary>
        /// An opaque colour with random channels.
        /// </summary>
        public static Color Random()
        {
            lock (_random)
            {
                return new Color((byte)_random.Next(256), (byte)_random.Next(256), (byte)_random.Next(256));
            }
        }

        /// <summary>
        /// Every named colour, one entry per value.
        /// </summary>
        public static readonly IList<Color> Colors = Enum.GetValues(typeof(NamedColor)).Cast<NamedColor>().Distinct().Select(c => new Color(c)).ToList().AsReadOnly();

        public static Color AliceBlue => new Color(NamedColor.AliceBlue);
        public static Color Black => new Color(NamedColor.Black);
        public static Color Blue => new Color(NamedColor.Blue);
        public static Color BlueViolet => new Color(NamedColor.BlueViolet);
        public static Color Brown => new Color(NamedColor.Brown);
        public static Color Cyan => new Color(NamedColor.Cyan);
        public static Color DarkBlue => new Color(NamedColor.DarkBlue);
        public static Color DarkGray => new Color(NamedColor.DarkGray);
        public static Color DarkGreen => new Color(NamedColor.DarkGreen);
        public static Color DarkOrange => new Color(NamedColor.DarkOrange);
        public static Color DarkRed => new Color(NamedColor.DarkRed);
        public static Color DimGray => new Color(NamedColor.DimGray);
        public static Color ForestGreen => new Color(NamedColor.ForestGreen);
        public static Color Gold => new Color(NamedColor.Gold);
        public static Color Goldenrod => new Color(NamedColor.Goldenrod);
        public static Color Gray => new Color(NamedColor.Gray);
        public static Color Green => new Color(NamedColor.Green);
        public static Color LightBlue => new Color(NamedColor.LightBlue);
        public static Color LightGoldenrodYellow => new Color(NamedColor.LightGoldenrodYellow);
        public static Color LightGray => new Color(NamedColor.LightGray);
        public static Color LightGreen => new Color(NamedColor.LightGreen);
        public static Color LightYellow => new Color(NamedColor.LightYellow);
        public static Color Magenta => new Color(NamedColor.Magenta);
        public static Color Orange => new Color(NamedColor.Orange);
        public static Color Purple => new Color(NamedColor.Purple);
        public static Color Red => new Color(NamedColor.Red);
        public static Color Transparent => new Color(NamedColor.Transparent);
        public static Color White => new Color(NamedColor.White);
        public static Color Yellow => new Color(NamedColor.Yellow);
        public static Color YellowGreen => new Color(NamedColor.YellowGreen);
    }
}
