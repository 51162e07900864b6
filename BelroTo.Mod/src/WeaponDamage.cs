/*
 * Cut, pierce and blunt damage amounts can be read either as fields or through an indexer keyed by
 * damage type. MeleeWeaponItem stores one of these per attack type in its "damage" map.
 */
namespace BelroTo.Mod
{
    using Newtonsoft.Json;
    using System.Diagnostics.CodeAnalysis;

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class WeaponDamage
    {
        public int Cut;
        public int Pierce;
        public int Blunt;
        public int ActiveDamageTypes = 3;

        /// <summary>
        /// Prints all three values even when they are zero, unlike MeleeWeaponItem.ToString, which
        /// filters them.
        /// </summary>
        public override string ToString()
        {
            return "Cut " + Cut + ", Pierce: " + Pierce + ", Blunt: " + Blunt;
        }

        /// <summary>
        /// An unlisted damage type reads as 0, and writes to it are ignored.
        /// </summary>
        public int this[WeaponDamageType type]
        {
            get
            {
                switch (type)
                {
                    case WeaponDamageType.Cut:
                        return Cut;
                    case WeaponDamageType.Pierce:
                        return Pierce;
                    case WeaponDamageType.Blunt:
                        return Blunt;
                    default:
                        return 0;
                }
            }
            set
            {
                if (type == WeaponDamageType.Cut)
                    Cut = value;
                else if (type == WeaponDamageType.Pierce)
                    Pierce = value;
                else if (type == WeaponDamageType.Blunt)
                    Blunt = value;
            }
        }

    }
}
