/*
 * A ranged weapon part attaches to Hand01L, while the weapon base uses Hand03R. It reads speed,
 * accuracy and power, and every instance gets CreateCopy set.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace BelroTo.Mod
{
    using System.Diagnostics.CodeAnalysis;

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class RangedWeaponItem : AbstractWeaponItem
    {
        public int Accuracy { get; set; }
        public int Power { get; set; }
        public override int AttachmentBone => (int)Common.Common.Bones.Hand01L;

        public override void ParseJson(JToken token)
        {
            base.ParseJson(token);

            // Speed, Accuracy and Power are all required keys.
            Speed = token["Speed"].Value<int>();
            Accuracy = token["Accuracy"].Value<int>();
            Power = token["Power"].Value<int>();
            // Set on every ranged weapon after parsing, since CreateCopy is excluded from JSON.
            CreateCopy = true;
        }

        public override string ToString()
        {
            return Name + " (" + WeaponType + ")\n" +
                   "Speed: " + Speed + "\n" +
                   "Accuracy: " + Accuracy + "\n" +
                   "Power: " + Power;
        }
    }
}
