/*
 * Says whether a character is player- or AI-controlled; In_Game equals Player, value 0.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities
{
    internal enum ControlledState
    {
        Player,
        Ai,
        In_Game = Player
    }
}
