/*
 * Selection mode that inherits all input handling; a right click reverts it to plain selection.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map.Actions
{
    internal class EpicActionHomeCastleSelection : EpicActionHexSelection
    {
        public EpicActionHomeCastleSelection()
        {
        }
    }
}
