/*
 * A projectile pack part reads a count and a projectile type on top of the base part data.
 * Whatever style is asked for, it always creates an InvisiblePartInstance with style index 0.
 * ToString reports the name, type and count.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Linq;
using System;

    using BelroTo.Sdk.Internals;
    using BelroTo.Sdk.Internals.Network;
    using System.Diagnostics.CodeAnalysis;
namespace BelroTo.Mod
{

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class ProjectilePackItem : SimpleItemPart
    {
        public float Weight { get; set; }

        public int Number { get; set; }

        public ProjectileType ProjectileType { get; set; }

        public override AbstractPartInstance CreateInstance(int styleIndex)
        {
            // The requested styleIndex is ignored, and 0 is always passed.
            return new InvisiblePartInstance(this, 0);
        }

        public override void ParseJson(JToken token)
        {
            base.ParseJson(token);

            Number = token["Number"].Value<int>();
            // Number is required, and ProjectileType is matched case-insensitively.
            ProjectileType = (ProjectileType)Enum.Parse(typeof(ProjectileType), token["ProjectileType"].ToString(), true);
        }

        public override string ToString()
        {
            var s = "";
            var parts = new List<string>();
            s += "Damage: " + string.Join(", ", parts) + "\n";

            return Name + " (Projectiles)\nType: " + ProjectileType + "\nNumber: " + Number + "\n" + s;
        }
    }
}
