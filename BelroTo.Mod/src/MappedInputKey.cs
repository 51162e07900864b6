/*
 * Names the input actions that keys map to, numbered 0 to 28 without gaps.
 */
namespace BelroTo.Mod
{
    public enum MappedInputKey
    {
        /// <summary>
        /// The four movement directions come first, at 0 to 3.
        /// </summary>
        Move_Forward = 0,
        Move_Back = 1,
        Move_Right = 2,
        Move_Left = 3,
        Jump = 4,
        Primary_Action = 5,
        Secondary_Action = 6,
        Free_Camera = 7,
        Stance_Lock = 8,
        Scoreboard = 9,
        Map = 10,
        Sprint = 11,
        Kick = 12,
        Bash = 13,
        Global_Chat = 14,
        Team_Chat = 15,
        Yell = 16,
        Auto_Run = 17,
        /// <summary>
        /// Arrow_Type_1 to Arrow_Type_4 take the consecutive values 18 to 21.
        /// </summary>
        Arrow_Type_1 = 18,
        Arrow_Type_2 = 19,
        Arrow_Type_3 = 20,
        Arrow_Type_4 = 21,
        First_Person = 22,
        Interact = 23,
        Call_To_Action = 24,
        Expand_Quests = 25,
        Walk = 26,
        Expand_Kill_Feed = 27,
        Reveal_Flags = 28
    }
}
