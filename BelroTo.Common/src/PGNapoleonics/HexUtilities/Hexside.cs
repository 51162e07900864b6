/*
 * Six hex directions numbered 0 to 5 clockwise from North, and a flags enum that gives each side
 * one bit so a set of sides fits in a single int.
 */
using System;

namespace PGNapoleonics.HexUtilities
{
    public enum Hexside
    {
        North,
        Northeast,
        Southeast,
        South,
        Southwest,
        Northwest,
    }

    [Flags]
    public enum HexsideFlags
    {
        None = 0,
        /// <summary>
        /// Each flag is 1 shifted left by the side's number: North is 1, South is 1 &lt;&lt; 3 = 8,
        /// Northwest is 32.
        /// </summary>
        North = 1 << (int)Hexside.North,
        Northeast = 1 << (int)Hexside.Northeast,
        Southeast = 1 << (int)Hexside.Southeast,
        South = 1 << (int)Hexside.South,
        Southwest = 1 << (int)Hexside.Southwest,
        Northwest = 1 << (int)Hexside.Northwest
    }
}
