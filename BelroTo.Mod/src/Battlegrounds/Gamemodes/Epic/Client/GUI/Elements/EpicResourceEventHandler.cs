/*
 * Declares a callback that receives the selected EpicResource.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Elements
{
    internal delegate void EpicResourceEventHandler( EpicResource selected );
}
