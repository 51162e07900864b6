using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.GameModes;
using BelroTo.Mod.Systems.StrategicMap;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    /// <summary>
    /// Base for objective popups on the strategic map; derived views may keep their first size and
    /// scale in these fields to restore them later.
    /// </summary>
    public abstract class AbstractObjectiveInfoView : Control
    {
        protected Size originalSize;
        protected float originalScale;
        protected bool gotOriginalSize;

        /**
         * Sets all details of the view.
         * To be used when map is opened with full details.
         */
        public abstract void SetDetails(MapObjectiveDto objective, int travelTime, StrategicMapDataModel model, bool fogRevealed);

        protected AbstractObjectiveInfoView()
        {
        }
    }
}
