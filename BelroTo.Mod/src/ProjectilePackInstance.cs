/*
 * Holds a pack of projectile groups keyed by int and wires it into an agent's inventory. When
 * added, it selects a group that still has projectiles and matches the ranged weapon: bolts for a
 * crossbow, arrows otherwise. On a server with a spawned inventory it broadcasts adds and
 * removals. Helpers report whether any group is below its maximum and refill every group to its
 * maximum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BelroTo.Common;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using static BelroTo.Sdk.Internals.Engine;
using Transform = BelroTo.Sdk.Internals.Transform;

namespace BelroTo.Mod
{
    class ProjectilePackInstance : AbstractItemInstance<ProjectilePackBlueprint>
    {
        public Dictionary<int, ProjectileGroupInstance> Projectiles;
        public ProjectileGroupInstance SelectedProjectile;
        public int Number { get; set; }
        public int MaxNumber { get; set; }
        public ProjectileType ProjectileType => BaseItem.ProjectileType;
        public ProjectilePackInstance(ProjectilePackBlueprint baseItem) : base(baseItem)
        {
            // Copies whatever MaxNumber holds while the constructor runs.
            Number = MaxNumber;
        }

        public int ProjectileIndex(ProjectileGroupInstance projectile)
        {
            // Returns the key of the first entry whose value equals the given group. When none
            // matches it returns 0, the default key, which cannot be told apart from a real key 0.
            return Projectiles.FirstOrDefault(p => p.Value == projectile).Key;
        }

        public bool ProjectilesToRefresh()
        {
            // Stops at the first group below its maximum. An empty dictionary gives false.
            var anyBelowMax = false;
            foreach (var projectileInstance in Projectiles)
            {
                var proj = projectileInstance.Value;
                if (proj.Number < proj.MaxNumber)
                {
                    anyBelowMax = true;
                    break;
                }
            }
            return anyBelowMax;
        }

        public void RefreshAllProjectiles()
        {
            foreach (var projectile in Projectiles)
            {
                var p = projectile.Value;
                p.Number = p.MaxNumber;
            }
        }

        public override void AddToInventory(AgentItems inventory, bool spawnIfPossible = true)
        {
            if (spawnIfPossible)
            {
                inventory.ProjectilePackEquipped = this;
                // With no ranged weapon, or any weapon type other than Crossbow, the pack selects
                // arrows.
                var projType = ProjectileType.Arrows;
                if (inventory.RangedWeapon?.WeaponType == WeaponType.Crossbow)
                {
                    projType = ProjectileType.Bolts;
                }
                // Picks the first group of the matching type that still has projectiles; if none
                // qualifies this is null and MaxNumber is left as it was.
                SelectedProjectile = Projectiles.FirstOrDefault(p => p.Value.Number > 0 && p.Value.Type.Type == projType).Value;
                inventory.SelectedProjectile = SelectedProjectile;
                if (inventory.SelectedProjectile != null)
                {
                    MaxNumber = inventory.SelectedProjectile.Number;
                }
            }
            // The broadcast happens whether or not spawnIfPossible selected a group.
            if (Network.IsServer && inventory.IsSpawned)
            {
                SendAddToAll();
            }
        }

        public override void RemoveFromInventory(AgentItems inventory)
        {
            // Both the pack and its selected group are cleared, so the inventory keeps no
            // reference to either.
            inventory.ProjectilePackEquipped = null;
            inventory.SelectedProjectile = null;
            if (Network.IsServer && inventory.IsSpawned)
            {
                SendRemoveToAll();
            }
        }
        
        public override string ToString()
        {
            var sb = new StringBuilder(base.ToString());
            sb.Append("Number: " + Number);
            var dmgs = new List<string>();
            sb.Append("Damage: ").Append(string.Join(", ", dmgs)).Append("\n");
            return sb.ToString();
        }
    }
}
