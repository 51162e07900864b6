/*
 * Lists an Epic character's states; Idle is another name for Active, and both are 0.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities
{
    internal enum CharacterState
    {
        Active,
        Inactive,
        InProp,
        Idle = Active
    }
}
