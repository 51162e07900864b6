/*
 * Wraps one packed color value and returns that same value from RandomColor.
 */
using BelroTo.Sdk.Internals;
using Steamworks;

namespace BelroTo.Mod
{
    public class ColorDiapason
    {
        private uint _color;

        public ColorDiapason(uint color)
        {
            _color = color;
        }

        public uint RandomColor =>
            _color;
    }
}
