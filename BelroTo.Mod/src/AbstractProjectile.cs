/*
 * Describes a projectile kind (damage, model, mass, range) and a counted stack of one kind, which
 * can be copied, loaded from JSON and printed as its damage and count.
 */
using Newtonsoft.Json.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class AbstractProjectile
    {
        public int Id;
        public ProjectileType Type;
        public WeaponDamage Damage;
        public string Name;
        public string ModelName;
        public string BlueprintName;
        public float Mass;
        public float Range;
    }

    internal class ProjectileGroupInstance
    {
        public AbstractProjectile Type;

        public int Number;
        public int MaxNumber;

        /// <summary>
        /// Shallow copy: the new group shares the same AbstractProjectile object, and only the
        /// counts are separate.
        /// </summary>
        public ProjectileGroupInstance Copy()
        {
            return new ProjectileGroupInstance
            {
                Type = Type,
                Number = Number,
                MaxNumber = MaxNumber,
            };
        }

        /// <summary>
        /// Needs the Type, Number and MaxNumber keys; Type is a key that is resolved through
        /// Items.ProjectileByKey.
        /// </summary>
        public static ProjectileGroupInstance FromJToken(JToken token)
        {
            return new ProjectileGroupInstance
            {
                Type = Items.ProjectileByKey(token["Type"].ToString()),
                Number = token["Number"].Value<int>(),
                MaxNumber = token["MaxNumber"].Value<int>()
            };
        }

        /// <summary>
        /// Example: Cut 5, Pierce 10, Blunt 0 and Number 12 give "C: 5, P: 10, B: 0 x 12".
        /// </summary>
        public override string ToString()
        {
            return "C: " + Type.Damage.Cut + ", P: " + Type.Damage.Pierce + ", B: " + Type.Damage.Blunt + " x " + Number;
        }
    }
}
