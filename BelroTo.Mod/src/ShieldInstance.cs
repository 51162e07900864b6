/*
 * Tracks one shield's hit points and handles how it joins and leaves an agent's inventory. Adding
 * always lists the shield, but equips it only when no shield is held and the equipped weapon
 * allows one, then refreshes the combat type. Removing despawns it, re-equips a weapon if needed
 * and removes arrow models stuck in the shield. On a server, hit point changes go to the owning
 * remote player and inventory changes go to everyone.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelroTo.Common;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using static BelroTo.Sdk.Internals.Engine;
using Transform = BelroTo.Sdk.Internals.Transform;

namespace BelroTo.Mod
{
    class ShieldInstance : AbstractItemInstance<ShieldItemBlueprint>
    {
        private int _hp;

        public ShieldInstance(ShieldItemBlueprint baseItem) : base(baseItem)
        {
            // Starts at full health, taken from the blueprint.
            _hp = BaseItem.MaxHp;
        }

        public int MaxHp => BaseItem.MaxHp;

        public int Hp
        {
            get
            {
                return _hp;
            }

            set
            {
                // Negative values clamp to 0, so 10 hp taking 25 damage stores 0. Only a server
                // sends the update, and only to a remote owning player, never to the host's own
                // player.
                _hp = value > 0 ? value : 0;
                if (Network.IsServer)
                {
                    if (Agent != null && Agent.Player != null && Agent.Player != Network.MyPlayer)
                    {
                        ItemsSynchronizer.SetShieldHp.SendToClient(Agent.Player, Agent.Id, _hp);
                    }
                }
            }
        }

        public override void AddToInventory(AgentItems inventory, bool spawnIfPossible = true)
        {
            inventory.Shields.Add(this);
            if (spawnIfPossible && inventory.ShieldEquipped == null)
            {
                // A shield is equipped alongside no weapon, a one-handed weapon or a spear. Any
                // other held weapon leaves it in Shields unequipped.
                if (inventory.WeaponEquipped == null ||
                    inventory.WeaponEquipped.WeaponType == WeaponType.OneHand ||
                    inventory.WeaponEquipped.WeaponType == WeaponType.Spear)
                {
                    inventory.ShieldEquipped = this;
                    if (inventory.IsSpawned) Spawn();
                    inventory.Agent.Get<HumanAgentData>().Combat.SetCombatType();
                }
            }
            if (inventory.IsSpawned && Network.IsServer)
            {
                SendAddToAll();
            }
            
        }

        public override void RemoveFromInventory(AgentItems inventory)
        {
            inventory.Shields.Remove(this);
            if (Spawned) Despawn();
            if (inventory.ShieldEquipped == this)
            {
                inventory.ShieldEquipped = null;
                // When no melee weapon is set, the first entry in Weapons becomes the equipped
                // weapon.
                if (inventory.MeleeWeapon == null && inventory.Weapons.Count > 0)
                    inventory.WeaponEquipped = inventory.Weapons[0];
            }
            inventory.Agent.Get<HumanAgentData>().Combat.SetCombatType();
            if (Network.IsServer && inventory.IsSpawned)
            {
                SendRemoveToAll();
            }

            // Each model named in ArrowsInShield is removed from the agent's entity. The list
            // itself is not cleared here.
            var arrows = inventory.ArrowsInShield;
            for (var i = 0; i < arrows.Count; i++)
            {
                inventory.Agent.Entity.RemoveModelInstance(inventory.Agent.Entity.FindModelInstance(arrows[i]));
            }
        }

        public void SetColisionPhysics(bool passive)
        {
            foreach (var item in Parts)
            {
                item.SetPhysics(Agent, passive, PhysicsObjectFlags.Shield);
            }
        }
        
        public override string ToString()
        {
            var sb = new StringBuilder(base.ToString());
            // Shows the maximum hit points, not the current Hp.
            sb.Append("Hitpoints: ").Append(MaxHp);
            return sb.ToString();
        }
    }
}
