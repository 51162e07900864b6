/*
 * Marks a reusable object with an in-use flag and a local id.
 */
namespace BelroTo.Mod
{
    internal interface IReusable
    {
        bool IsUsed { get; set; }
        int LocalId { get; set; }
    }
}
