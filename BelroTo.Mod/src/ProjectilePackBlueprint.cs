/*
 * Describes a pack of projectiles as an item blueprint. It holds a list of projectile groups
 * loaded from JSON or from a network message, and it derives the pack's total count and projectile
 * type from those groups and its pack-material part.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json.Linq;

using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    class ProjectilePackBlueprint : AbstractItemBlueprint
    {
        public int Number;
        public ProjectileType ProjectileType;
        public List<ProjectileGroupInstance> Projectiles;

        public override ItemBlueprintType Type
        {
            get
            {
                return ItemBlueprintType.ProjectilePack;
            }
        }

        public override bool IsValid()
        {
            if (!base.IsValid())
                return false;

            // A pack is only valid with a PackMaterial part, which CalculateItemStats relies on
            // when it casts that part.
            return Parts.ContainsKey(ItemPartEnum.PackMaterial);
        }

        public override string ToString()
        {
            return "Number: " + Number;
        }

        public override AbstractItemInstance CreateInstance()
        {
            var instance = new ProjectilePackInstance(this);
            instance.Projectiles = new Dictionary<int, ProjectileGroupInstance>();
            // Each group's Copy() result is keyed by its list position, so three groups give keys
            // 0, 1 and 2.
            for (var i = 0; i < Projectiles.Count; i++)
            {
                instance.Projectiles.Add(i, Projectiles[i].Copy());
            }
            return instance;
        }

        public override void CalculateItemStats()
        {
            base.CalculateItemStats();
            var packpart = (ProjectilePackItem)Parts[ItemPartEnum.PackMaterial].Item1;
            // Number is the sum over all groups, so groups of 12 and 8 give 20. The cast above
            // throws if the PackMaterial part is not a ProjectilePackItem.
            var total = 0;
            for (var i = 0; i < Projectiles.Count; i++)
            {
                total += Projectiles[i].Number;
            }
            Number = total;
            ProjectileType = packpart.ProjectileType;
        }

        // PROJECTILE PACK
        public override void ParseJsonCustom(JToken token)
        {
            Projectiles = token["Projectiles"].Select(ProjectileGroupInstance.FromJToken).ToList();
        }

        public override void PutCustomNetmsg(Message message)
        {
            // The group count is written with width 7, then each group's type id, number and
            // maximum with width 8. GetCustomNetmsg must read the same fields with the same widths
            // in the same order.
            message.PutInt(Projectiles.Count, 7);
            foreach (var p in Projectiles)
            {
                message.PutInt(p.Type.Id, 8);
                message.PutInt(p.Number, 8);
                message.PutInt(p.MaxNumber, 8);
            }
        }

        public override void GetCustomNetmsg(Message message)
        {
            var groupCount = message.TakeInt(7);
            // The 3 is only an initial capacity; the loop adds as many groups as the message
            // declares.
            Projectiles = new List<ProjectileGroupInstance>(3);
            for (int i = 0; i < groupCount; i++)
            {
                var type = Items.ProjectileById(message.TakeInt(8));
                var number = message.TakeInt(8);
                var max = message.TakeInt(8);
                Projectiles.Add(new ProjectileGroupInstance { Type = type, Number = number, MaxNumber = max });
            }
        }
    }
}
