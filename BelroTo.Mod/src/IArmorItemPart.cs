/*
 * Exposes an armor part's ArmorStats for each ArmorArea as a dictionary.
 */
using System.Collections.Generic;

namespace BelroTo.Mod
{
    internal interface IArmorItemPart
    {
        Dictionary<ArmorArea, ArmorStats> ArmorValues
        {
            get;
        }
    }
}
