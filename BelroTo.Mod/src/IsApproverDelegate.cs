/*
 * Declares a parameterless callback that returns a bool.
 */
namespace BelroTo.Mod
{
    public delegate bool IsApproverDelegate();
}
