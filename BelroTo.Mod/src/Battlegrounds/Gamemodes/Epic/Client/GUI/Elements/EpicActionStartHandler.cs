/*
 * Declares a callback that receives the IEpicAction being started.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Elements
{
    internal delegate void EpicActionStartHandler(IEpicAction action);
}
