/*
 * Lists the outcomes of validating a prop's placement; CorrectPosition is another name for Ok, and
 * both are 0.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction
{
    internal enum PropValidationResult
    {
        Ok = 0,
        WrongRotation = 1,
        WrongPosition = 2,
        PropIntersects = 3,
        OwnershipIntersects = 4,
        Special = 5,
        CorrectPosition = Ok
    }
}
