/*
 * Declares a callback for an impact on a block.
 */
namespace BelroTo.Mod
{
    internal interface IDefendImpactHandler
    {
        void ImpactOnBlock();
    }
}
