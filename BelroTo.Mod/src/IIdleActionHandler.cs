/*
 * Extends IActionHandler with a call that sets the idle state.
 */
namespace BelroTo.Mod
{
    internal interface IIdleActionHandler : IActionHandler
    {
        void SetIdle();
    }
}
