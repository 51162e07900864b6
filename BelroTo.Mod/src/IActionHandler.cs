/*
 * Declares a handler that is updated with a float time value.
 */
namespace BelroTo.Mod
{
    internal interface IActionHandler
    {
        void Update(float time);
    }
}
