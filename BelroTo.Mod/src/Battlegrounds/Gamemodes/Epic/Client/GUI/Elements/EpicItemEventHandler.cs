/*
 * Declares a callback that receives the selected EpicItem.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Elements
{
    internal delegate void EpicItemEventHandler( EpicItem selected );
}
