/*
 * Lists movement actions, numbered 0 to 46 and grouped as standing, walking, running, sprinting,
 * jumping, leaping, falling and returning to idle.
 */
namespace BelroTo.Mod
{
    public enum MovementAction
    {
        Stand = 0,
        TurnLeft = 1,
        TurnRight = 2,
        /// <summary>
        /// Walking spans 3 to 11: forward, forward with a turn, backward, the two sides and the
        /// four diagonals.
        /// </summary>
        WalkForward = 3,
        WalkForwardTurn = 4,
        WalkBackward = 5,
        WalkLeft = 6,
        WalkRight = 7,
        WalkForwardLeft = 8,
        WalkForwardRight = 9,
        WalkBackwardLeft = 10,
        WalkBackwardRight = 11,
        /// <summary>
        /// Running repeats the walking pattern nine values higher; for example, WalkLeft is 6 and
        /// RunLeft is 15.
        /// </summary>
        RunForward = 12,
        RunForwardTurn = 13,
        RunBackward = 14,
        RunLeft = 15,
        RunRight = 16,
        RunForwardLeft = 17,
        RunForwardRight = 18,
        RunBackwardLeft = 19,
        RunBackwardRight = 20,
        SprintForward = 21,
        /// <summary>
        /// Jumps span 22 to 31 and leaps span 32 to 40, and each group ends with a landing value.
        /// </summary>
        JumpInPlace = 22,
        JumpForward = 23,
        JumpBackward = 24,
        JumpLeft = 25,
        JumpRight = 26,
        JumpForwardLeft = 27,
        JumpForwardRight = 28,
        JumpBackwardLeft = 29,
        JumpBackwardRight = 30,
        JumpLand = 31,
        LeapForward = 32,
        LeapBackward = 33,
        LeapLeft = 34,
        LeapRight = 35,
        LeapForwardLeft = 36,
        LeapForwardRight = 37,
        LeapBackwardLeft = 38,
        LeapBackwardRight = 39,
        LeapLand = 40,
        Fall = 41,
        FallLand = 42,
        ReturnToIdleSlow = 43,
        ReturnToIdleMedium = 44,
        ReturnToIdleFast = 45,
        /// <summary>
        /// Default, at 46, is the highest value.
        /// </summary>
        Default = 46,
        // The troop designer's (BelroTo.EpicClient) name for the standing idle.
        Stop = Stand,
    }
}
