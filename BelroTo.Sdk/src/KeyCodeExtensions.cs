/*
 * Extension predicates that classify key codes: the three mouse buttons Mouse0 to Mouse2, and
 * modifier keys, which count the left and right variants of shift, control and alt alike.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Sdk
{
    public static class KeyCodeExtensions
    {
        public static bool IsMouse(this KeyCode value) { return value == KeyCode.Mouse0 || value == KeyCode.Mouse1 || value == KeyCode.Mouse2; }
        /// <summary>
        /// True exactly when IsShift, IsControl or IsAlt would be true for the same value.
        /// </summary>
        public static bool IsModifier(this KeyCode value) { return value == KeyCode.LeftShift || value == KeyCode.RightShift || value == KeyCode.LeftControl || value == KeyCode.RightControl || value == KeyCode.LeftAlt || value == KeyCode.RightAlt; }
        public static bool IsShift(this KeyCode value) { return value == KeyCode.LeftShift || value == KeyCode.RightShift; }
        public static bool IsControl(this KeyCode value) { return value == KeyCode.LeftControl || value == KeyCode.RightControl; }
        public static bool IsAlt(this KeyCode value) { return value == KeyCode.LeftAlt || value == KeyCode.RightAlt; }
    }
}
