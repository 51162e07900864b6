/*
 * Builds a style set for a control and its list items. The control uses the shared thin window
 * border, and items get dim white text on half-transparent black, 25 units high.
 */
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;

namespace BelroTo.Mod.Systems.Barracks
{
    internal class RegionAppearance : Appearance
    {
        public RegionAppearance()
        {
            var font = Appearances.SongStd.Regular(22f);
            Control = new StyleCollection();
            Item = new StyleCollection();
            Control.Default = Appearances.WindowThinBorder;
            Item.Default = new Style
            {
                ForeColor = Colors.DimWhite,
                BackColor = Color.Black.Alpha(0.5f),
                Font = font,
                Size = new Size(0f, 25f)
            };
            // The hover style sets only the two colors and leaves the font and size unset here.
            Item[StyleState.Hover] = new Style
            {
                ForeColor = Color.White,
                BackColor = new Color(191, 154, 108)
            };
        }
    }
}
