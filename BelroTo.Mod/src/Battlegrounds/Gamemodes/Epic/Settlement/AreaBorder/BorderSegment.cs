/*
 * Defines a border segment type that has only an empty constructor.
 */
using BelroTo.Mod.Trail;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Settlement.AreaBorder
{
    public class BorderSegment
    {
        public BorderSegment()
        {

        }
    }
}
