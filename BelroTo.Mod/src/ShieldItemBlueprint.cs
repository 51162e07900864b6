/*
 * Makes a shield blueprint that requires a shield part, takes its maximum hit points from that
 * part and creates shield instances from itself.
 */
using System;

using Newtonsoft.Json.Linq;

using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    class ShieldItemBlueprint : AbstractItemBlueprint
    {
        public int MaxHp;

        public override ItemBlueprintType Type
        {
            get
            {
                return ItemBlueprintType.Shield;
            }
        }

        public override bool IsValid()
        {
            if (!base.IsValid())
                return false;

            return Parts.ContainsKey(ItemPartEnum.ShieldItemPart);
        }

        public override AbstractItemInstance CreateInstance()
        {
            return new ShieldInstance(this);
        }

        public override void CalculateItemStats()
        {
            base.CalculateItemStats();
            // IsValid guarantees this key exists; the cast throws if the stored part is not a
            // ShieldItem.
            var part = (ShieldItem)Parts[ItemPartEnum.ShieldItemPart].Item1;

            MaxHp = part.MaxHp;
        }
    }
}
