using System;

namespace BelroTo.Mod
{
    /// <summary>
    /// Input bits of an agent, stored as the ulong Player.ControlFlags. The low six bits are the
    /// movement flags (Moves).
    /// </summary>
    [Flags]
    public enum AgentControlFlags : ulong
    {
        None = 0,
        MoveForward = 1 << 0,
        MoveBackward = 1 << 1,
        MoveLeft = 1 << 2,
        MoveRight = 1 << 3,
        Walk = 1 << 4,
        Sprint = 1 << 5,
        Jump = 1 << 6,
        DisableSprint = 1 << 7,
        DisableJump = 1 << 8,
        Combat = 1 << 9,
        LeftMouseState = 1 << 10,
        RightMouseState = 1 << 11,
        WalkForward = Walk | MoveForward,
        Moves = MoveForward | MoveBackward | MoveLeft | MoveRight | Walk | Sprint
    }
}
