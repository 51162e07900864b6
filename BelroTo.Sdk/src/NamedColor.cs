/*
 * Named colours as 32-bit ARGB values, with alpha in the top byte.
 */
namespace BelroTo.Sdk
{
    /// <summary>
    /// Web colour names the code uses, each valued as its opaque ARGB code (0xAARRGGBB); Transparent is white
    /// with zero alpha.
    /// </summary>
    public enum NamedColor : uint
    {
        /// <summary>
        /// The enum is uint because every opaque value has 0xFF in its top byte and so exceeds
        /// int.MaxValue; with an int base these constants would not compile.
        /// </summary>
        AliceBlue = 0xFFF0F8FF,
        Black = 0xFF000000,
        Blue = 0xFF0000FF,
        BlueViolet = 0xFF8A2BE2,
        Brown = 0xFFA52A2A,
        Cyan = 0xFF00FFFF,
        DarkBlue = 0xFF00008B,
        DarkCyan = 0xFF008B8B,
        DarkGray = 0xFFA9A9A9,
        DarkGreen = 0xFF006400,
        DarkOrange = 0xFFFF8C00,
        DarkRed = 0xFF8B0000,
        DarkTurquoise = 0xFF00CED1,
        DimGray = 0xFF696969,
        ForestGreen = 0xFF228B22,
        Gold = 0xFFFFD700,
        Goldenrod = 0xFFDAA520,
        Gray = 0xFF808080,
        Green = 0xFF008000,
        LightBlue = 0xFFADD8E6,
        LightGoldenrodYellow = 0xFFFAFAD2,
        LightGray = 0xFFD3D3D3,
        LightGreen = 0xFF90EE90,
        LightYellow = 0xFFFFFFE0,
        Magenta = 0xFFFF00FF,
        Orange = 0xFFFFA500,
        Purple = 0xFF800080,
        Red = 0xFFFF0000,
        White = 0xFFFFFFFF,
        Yellow = 0xFFFFFF00,
        YellowGreen = 0xFF9ACD32,
        /// <summary>
        /// Transparent differs from White only in its alpha byte, so a comparison of the RGB bytes
        /// alone treats the two as equal.
        /// </summary>
        Transparent = 0x00FFFFFF,
    }
}
