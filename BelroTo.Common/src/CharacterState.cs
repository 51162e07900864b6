/*
 * Lists character states; Idle shares Active's value, so the two compare equal.
 */
namespace BelroTo.Common
{
    public enum CharacterState
    {
        Inactive,
        InProp,
        Active,
        Idle = Active,
    }
}
