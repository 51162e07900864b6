/*
 * Builds a ranged weapon instance whose power and accuracy are the blueprint values scaled by
 * Coefficient. Outside a client, it also gives the owner a default secondary weapon when it enters
 * an inventory.
 */
using System.Text;
using BelroTo.Common;
using BelroTo.Sdk.Internals.Network;
using static BelroTo.Sdk.Internals.Engine;
using Transform = BelroTo.Sdk.Internals.Transform;

namespace BelroTo.Mod
{
    class RangedWeaponInstance : AbstractWeaponInstance
    {
        private readonly int _power;
        private readonly int _accuracy;

        public float Power => _power;
        public int Accuracy => _accuracy;

        public RangedWeaponInstance(SimpleRangedWeaponBlueprint baseItem) : base(baseItem)
        {
            // The int cast truncates: Power 50 with Coefficient 0.75 gives 37, which Power then
            // returns as the float 37.
            _power = (int) (baseItem.Power * Coefficient);
            _accuracy = (int) (baseItem.Accuracy * Coefficient);
        }

        public override void AddToInventory(AgentItems inventory, bool spawnIfPossible = true)
        {
            // spawnIfPossible is forwarded so the base call honours the caller's choice.
            base.AddToInventory(inventory, spawnIfPossible);
            // Runs anywhere except a client, and adds a new DefaultSecondaryWeapon instance on
            // every call.
            if (!Network.IsClient)
            {
                inventory.AddItem(Items.DefaultSecondaryWeapon.CreateInstance());
            }
        }
        
        public override string ToString()
        {
            var sb = new StringBuilder(base.ToString());
            sb.Append("Type: ").Append(WeaponType).Append("\n");
            sb.Append("Speed: ").Append(Speed).Append("\n");
            sb.Append("Power: ").Append(Power);
            sb.Append("Accuracy: ").Append(Accuracy);

            return sb.ToString();
        }
    }
}
