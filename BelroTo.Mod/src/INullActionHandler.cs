/*
 * Declares a call to set a null action; resetMove defaults to true.
 */
namespace BelroTo.Mod
{
    internal interface INullActionHandler
    {
        void SetNullAction(bool resetMove = true);
    }
}
