/*
 * Lists voice command actions with implicit values 0 to 18 in declared order, so inserting one
 * renumbers every later value.
 */
namespace BelroTo.Mod
{
    public enum VoiceCommandsAction
    {
        Shortcut_Key,

        Open_Fast_Commands,

        Open_Command_Catagories,

        Follow_Me,

        Yell,

        Hello,

        Thanks,

        Sorry,

        Attack_Commands,

        Defend_Commands,

        Social_Commands,

        Attack,

        Aim,

        Shoot,

        Shield_Wall,

        Defend,

        Hold_Position,

        Retreat,

        Fall_Back,
    }
}
