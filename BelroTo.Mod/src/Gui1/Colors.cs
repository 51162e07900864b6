/*
 * Holds a fixed palette of named colours as static readonly fields. Each colour is built once,
 * from three component values, when the class is first initialised, and every reader then shares
 * it. Most colours come in families in which a base shade has Light, Dim and Dark siblings. A few
 * entries name roles, such as friend, enemy or squad members, rather than hues.
 */
using BelroTo.Sdk;

namespace BelroTo.Mod.Gui1
{
    /// <summary>
    /// Because the class is internal and static, the palette can only be read from inside this
    /// assembly and is never instantiated. Because the fields are readonly, none can be pointed at
    /// a different Color after initialisation.
    /// </summary>
    internal static class Colors
    {
        /// <summary>
        /// The NEW_ pair sits beside the Friendly and Enemy entries further down but uses different
        /// values. For example, this one is 95,106,163 against 121,133,218 for Friendly, so picking
        /// one name or the other gives a different shade.
        /// </summary>
        public static readonly Color NEW_Friendly = new Color(95, 106, 163);
        public static readonly Color NEW_Enemy = new Color(163, 95, 95);
        
        /// <summary>
        /// In most families every component falls from Light (where present) to base to Dim to
        /// Dark. For example, Red is 137,52,52, DimRed is 107,40,40 and DarkRed is 84,31,31.
        /// </summary>
        public static readonly Color LightRed = new Color(192, 75, 75);
        public static readonly Color Red = new Color(137, 52, 52);
        public static readonly Color DimRed = new Color(107, 40, 40);
        public static readonly Color DarkRed = new Color(84, 31, 31);
        
        public static readonly Color Green = new Color(77, 137, 76);
        public static readonly Color DimGreen = new Color(46, 93, 44);
        public static readonly Color DarkGreen = new Color(32, 64, 31);
        
        public static readonly Color LightBlue = new Color(102, 113, 187);
        public static readonly Color Blue = new Color(76, 84, 137);
        public static readonly Color DimBlue = new Color(55, 61, 97);
        public static readonly Color DarkBlue = new Color(42, 46, 75);
        
        public static readonly Color Camo = new Color(172, 176, 104);
        public static readonly Color DimCamo = new Color(112, 115, 67);
        public static readonly Color DarkCamo = new Color(71, 73, 42);
        
        public static readonly Color Yellow = new Color(208, 219, 32);
        public static readonly Color DimYellow = new Color(154, 162, 24);
        public static readonly Color DarkYellow = new Color(81, 85, 12);
        
        public static readonly Color LightPurple = new Color(160, 82, 155);
        public static readonly Color Purple = new Color(124, 77, 121);
        public static readonly Color DimPurple = new Color(90, 56, 88);
        public static readonly Color DarkPurple = new Color(71, 33, 69);
     
        public static readonly Color LightTurquoise = new Color(120, 209, 208);
        public static readonly Color Turquoise = new Color(105, 186, 179);
        public static readonly Color DimTurquoise = new Color(66, 118, 114);
        public static readonly Color DarkTurquoise = new Color(38, 69, 66);
        
        public static readonly Color Brown = new Color(94, 61, 61);
        public static readonly Color DimBrown = new Color(62, 41, 41);
        public static readonly Color DarkBrown = new Color(43, 26, 26);
        
        public static readonly Color Maroon = new Color(124, 52, 52);
        public static readonly Color DimMaroon = new Color(80, 42, 42);
        public static readonly Color DarkMaroon = new Color(49, 33, 33);
        
        public static readonly Color SaddleBrown = new Color(108, 57, 57);
        public static readonly Color DimSaddleBrown = new Color(67, 43, 43);
        public static readonly Color DarkSaddleBrown = new Color(67, 48, 48);
        
        public static readonly Color Orange = new Color(173, 106, 10);
        public static readonly Color DimOrange = new Color(126, 75, 3);
        public static readonly Color DarkOrange = new Color(75, 44, 1);
        
        /// <summary>
        /// TrueBlack is zero on all three components, while Black is 29 on each, so the two are not
        /// interchangeable. TrueWhite and White follow the same pattern, at 255 against 245.
        /// </summary>
        public static readonly Color TrueBlack = new Color(0, 0, 0);
        public static readonly Color Black = new Color(29, 29, 29);

        public static readonly Color LightGray = new Color(127, 127, 127);
        public static readonly Color Gray = new Color(100, 100, 100);
        public static readonly Color DimGray = new Color(71, 71, 71);
        public static readonly Color DarkGray = new Color(48, 48, 48);
        
        public static readonly Color LightSilver = new Color(180, 180, 180);
        public static readonly Color Silver = new Color(149, 149, 149);

        public static readonly Color TrueWhite = new Color(255, 255, 255);
        public static readonly Color White = new Color(245, 245, 245);
        public static readonly Color DimWhite = new Color(234, 234, 234);
        
        /// <summary>
        /// SquadLeader repeats the exact values of LightTurquoise, 120,209,208, but as a separate
        /// field, so editing one does not change the other.
        /// </summary>
        public static readonly Color SquadLeader = new Color(120,209,208);
        public static readonly Color SquadMate = new Color(120, 169, 209);
        
        public static readonly Color Friendly = new Color(121, 133, 218);  
        public static readonly Color Enemy = new Color(228, 95, 95);
        
        public static readonly Color BrightWindow = new Color(216, 218, 203);
        public static readonly Color LightWindow = new Color(184, 185, 172);
        public static readonly Color Window = new Color(143, 144, 133);
        public static readonly Color DimWindow = new Color(98, 99, 91);
        public static readonly Color DarkWindow = new Color(68, 68, 63);
    }
}
