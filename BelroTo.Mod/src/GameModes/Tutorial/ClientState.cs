/*
 * Lists the tutorial client states; None is another name for Undefined, and both are 0.
 */
namespace BelroTo.Mod.GameModes.Tutorial
{
    public enum ClientState
    {
        Undefined = 0,
        AllLessons = 1,
        SingleLesson = 2,
        Sparring = 3,
        None = Undefined,
    }
}
