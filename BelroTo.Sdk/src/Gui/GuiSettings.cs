/*
 * Public static fields rather than constants, so any code can change these shared GUI defaults at
 * run time.
 */
namespace BelroTo.Sdk.Gui
{
    public static class GuiSettings
    {
        public static float CaretBlinkRate = 0.4f;
        public static float CaretCharDivideOnClick = 0.5f;
        public static float CaretWidth = 2;
        public static int TextBoxCharacterShiftCount = 9;
    }
}
