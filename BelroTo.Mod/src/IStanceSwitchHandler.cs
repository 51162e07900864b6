/*
 * Declares how to start and finish a stance change for a WeaponStance subtype.
 */
namespace BelroTo.Mod
{
    internal interface IStanceSwitchHandler<TStance> where TStance : WeaponStance
    {
        bool StartChangeStance(TStance stance);

        void FinishStanceChange(TStance stance);
    }
}
