using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

// ReSharper disable All

namespace BelroTo.Mod{
	
	/**
	 * stores the items in the inventory
	 * with the corresponding agent
	 */
	internal class AgentItems {
		/// <summary>
		/// Instance ids count up and are never reused while this inventory lives; other clients
		/// look items up by them.
		/// </summary>
		private int _maxId = 0;

		public Agent Agent;
		private HumanAgentData _data;
		private const int MAX_PROJECTILE_TYPES = 4;
		public const int MAX_PROJECTILES = 30;
		/// <summary>
		/// Number of distinct projectile types recorded so far; it only increases and caps at
		/// MAX_PROJECTILE_TYPES.
		/// </summary>
		private int _projectileTypesUsed = 0;

		public bool IsSpawned = false;

		/**
		 * get the currently equipped weapon /shield
		 */
		public AbstractWeaponInstance WeaponEquipped { get; set;}
		public ShieldInstance ShieldEquipped { get; set; }
		public ProjectilePackInstance ProjectilePackEquipped { get; set; }
		public ProjectileGroupInstance SelectedProjectile { get; set; }

		/**
		 * get any equeipped weapon as melee weapon or NULL
		 */
		public MeleeWeaponInstance MeleeWeapon
		{ get { return ( WeaponEquipped as MeleeWeaponInstance); } }

		/**
		 * get any equipped weapon as ranged weapon or NULL
		 */
		public RangedWeaponInstance RangedWeapon
		{ get { return (WeaponEquipped as RangedWeaponInstance); } }


		public EntityModelId RibbonModelId = EntityModelId.Invalid;

		public List<AbstractItemInstance> AllItems = new List<AbstractItemInstance>();
		public List<AbstractWeaponInstance> Weapons                          = new List<AbstractWeaponInstance>();
		public List<ShieldInstance> Shields                                  = new List<ShieldInstance>();
		public List<EntityModelId> ArrowsInShield                            = new List<EntityModelId>();
		public Dictionary<ArmorSlot, ArmorInstance> Armor                    = new Dictionary<ArmorSlot, ArmorInstance>();
		/// <summary>
		/// Pack indices of projectile types already used; -1 marks an empty slot.
		/// </summary>
		private int[] projectile_indices = new int[MAX_PROJECTILE_TYPES];

		public AgentItems(HumanAgentData data){
			Agent = data.Agent;
			for (int i = 0; i < projectile_indices.Length; i++){
				projectile_indices[i] = -1;
			}
			_data = data;
		}

		/// <summary>
		/// The selected projectile may be used while free type slots remain; once all are taken,
		/// only a type already recorded is allowed.
		/// </summary>
		public bool SelectedProjectileValid() {
			bool valid = false;
			if(_projectileTypesUsed < MAX_PROJECTILE_TYPES) {
				valid = true;
			} else {
				for(int i = 0; i < projectile_indices.Count(); i++) {
					if(ProjectilePackEquipped.ProjectileIndex(SelectedProjectile) == projectile_indices[i]) {
						valid = true;
					}
				}
			}
			return valid;

		}
		/// <summary>
		/// Counts the projectiles spent across the equipped pack, for example max 20 and 14 left
		/// gives 6.
		/// </summary>
		public int ProjectilesUsed() {
			int totalUsed = 0;
			foreach(ProjectileGroupInstance item in ProjectilePackEquipped.Projectiles.Values) {
				totalUsed += item.MaxNumber - item.Number;
			}
			return totalUsed;
		}

		/// <summary>
		/// Records a type only once, and only while a slot is free; once all slots are taken new
		/// types are not recorded.
		/// </summary>
		public void SetProjectileInUse(ProjectileGroupInstance projectile) {

			if (_projectileTypesUsed < MAX_PROJECTILE_TYPES) {
				int newIndex = ProjectilePackEquipped.ProjectileIndex(projectile);
				for (int i = 0; i < projectile_indices.Count(); i++) {

					if (projectile_indices[i] == newIndex) return;
				}
				projectile_indices[_projectileTypesUsed] = newIndex;
				_projectileTypesUsed++;
			}
		}
		/**
		 * force respawn of equipment (weapon, shield + projectiles + armor)
		 */
		public void Spawn(){
			// Despawns first so parts that are already shown are not spawned a second time.
			if(IsSpawned)
				Despawn();

			if(WeaponEquipped != null)
				WeaponEquipped.Spawn();
			if(ShieldEquipped != null)
				ShieldEquipped.Spawn();
			if(ProjectilePackEquipped != null)
				ProjectilePackEquipped.Spawn();
			foreach(ArmorInstance instance in Armor.Values){
				instance.Spawn();
			}

			IsSpawned = true;
		}

		/**
		 * force despawn of any equipment (weapons, shield, projectiles, armor)
		 */
		public void Despawn(){
			if(WeaponEquipped != null)
				WeaponEquipped.Despawn();
			if(ShieldEquipped != null)
				ShieldEquipped.Despawn();
			if(ProjectilePackEquipped != null)
				ProjectilePackEquipped.Despawn();
			foreach(ArmorInstance instance in Armor.Values){
				instance.Despawn();
			}

			IsSpawned = false;
		}

		/**
		 * clear equipment storage
		 */
		public void Clear(){
			if(IsSpawned)
				Despawn();

			WeaponEquipped = null;
			ShieldEquipped = null;
			ProjectilePackEquipped = null;
			Armor.Clear();
			Weapons.Clear();
			Shields.Clear();
			AllItems.Clear();
		}

		/**
		 * add item to equipment storage
		 *
		 * @param item Instance to be added
		 * @param spawnIfPossible should the item be spawned?
		 *                        only used on the server and ignored if the instance gets attached
		 *                        because they are always spawned on new items
		 *                        see AbstractItemInstance.AddToInventory
		 */
		public void AddItem(AbstractItemInstance item, bool spawnIfPossible = true){
			// The id is assigned before AddToInventory because the item subclasses send InstanceId
			// over the network during that call.
			AllItems.Add(item);
			item.InstanceId = _maxId++;
			item.Agent      = Agent;

			item.AddToInventory(this, spawnIfPossible);

			// Weight and encumbrance are only pushed to the agent data while the equipment is
			// spawned.
			if(IsSpawned){
				var data = Agent.Get<HumanAgentData>();
				data.SetEncumbrance(GetTotalEncumbrance());
				data.SetFlatEncumbrance(GetTotalFlatEncumbrance());
				data.Weight      = GetTotalWeight();
			}
		}

		/**
		 * remove item from equipment storage
		 *
		 * @param item equipped object to be removed
		 */
		public void RemoveItem(AbstractItemInstance item){
			AllItems.Remove(item);
			item.RemoveFromInventory(this);
			item.Agent = null;

			if(IsSpawned){
				var data = Agent.Get<HumanAgentData>();
				data.SetEncumbrance(GetTotalEncumbrance());
				data.SetFlatEncumbrance(GetTotalFlatEncumbrance());
				data.Weight      = GetTotalWeight();
			}
		}

		/**
		 * query item by id
		 *
		 * @param id id to query
		 * @return NULL if not found or corresponding item
		 */
		public AbstractItemInstance GetById(int id){
			return AllItems.FirstOrDefault(instance => instance.InstanceId == id);
		}

		/**
		 * get armor stats of accoridng body part
		 *
		 * @param area body part to query
		 * @return array of stats for accoridng part or empty array of no stats available
		 */
		public IEnumerable<ArmorStats> ArmorForArea(ArmorArea area){
			foreach(ArmorInstance instance in Armor.Values){
				ArmorStats stats;
				if(instance.ArmorValues.TryGetValue(area, out stats)){
					yield return stats;
				}
			}
		}

		/**
		 * send all items to newly joined player
		 *
		 * @param player player to be updated
		 */
		public void SendToNewPlayer(Player player){
			foreach(AbstractItemInstance item in AllItems){
				item.SendToNewPlayer(player);
			}
		}

		/**
		 * switch to next weapon (or no item)
		 * all not being currently worn will be removed (i.e. their visual component)
		 * this only affects the visual representation but still impacts
		 * calculation of total weight and other attributes
		 */
		public void SwitchToNextWeapon(){
			int idx = Weapons.IndexOf(WeaponEquipped);

			// Wraps from the last weapon, or from having none, back to the first; with one weapon
			// that is already equipped nothing changes.
			AbstractWeaponInstance newWeapon = (WeaponEquipped == null || idx == Weapons.Count - 1 ? Weapons.FirstOrDefault() : Weapons[(idx + 1)]);
			if(newWeapon == null || newWeapon == WeaponEquipped)
				return;

			EquipItem(newWeapon);
		}

		public void UnequipWeapon(){
			WeaponEquipped?.Despawn();
			ShieldEquipped?.Despawn();
		}

		public void EquipWeapon(){
			WeaponEquipped?.Spawn();
			ShieldEquipped?.Spawn();
		}

		public T GetArmorPart<T>(ArmorSlot slot, ItemPartEnum part) where T : AbstractItemPart {
			ArmorInstance armorInstance;
			if(!Armor.TryGetValue(slot, out armorInstance))
				return null;

			return (T) armorInstance.GetBaseItem().GetPart(part);
		}

		public bool HasArmorPart(ArmorSlot slot, ItemPartEnum part){
			ArmorInstance armorInstance;
			if(!Armor.TryGetValue(slot, out armorInstance))
				return false;

			return armorInstance.GetBaseItem().GetPart(part) != null;
		}

		public bool HasBodyArmor(){
			bool hasTop = HasArmorPart(ArmorSlot.BodyTop, ItemPartEnum.BodyTop);
			bool hasMail = HasArmorPart(ArmorSlot.BodyMail, ItemPartEnum.BodyMail);
			bool hasPadded = HasArmorPart(ArmorSlot.BodyPadded, ItemPartEnum.BodyPadded);
			bool hasClothing = HasArmorPart(ArmorSlot.BodyClothing, ItemPartEnum.BodyClothing);
			return hasTop | hasMail | hasPadded | hasClothing;
		}

		public AbstractItemPart GetTopLevelArmor(){
			return GetArmorPart<AbstractItemPart>(ArmorSlot.BodyTop, ItemPartEnum.BodyTop)
				?? GetArmorPart<AbstractItemPart>(ArmorSlot.BodyMail, ItemPartEnum.BodyMail)
				?? GetArmorPart<AbstractItemPart>(ArmorSlot.BodyPadded, ItemPartEnum.BodyPadded)
				?? GetArmorPart<AbstractItemPart>(ArmorSlot.BodyClothing, ItemPartEnum.BodyClothing)
				?? GetArmorPart<AbstractItemPart>(ArmorSlot.BodyClothing, ItemPartEnum.BodyUndergarment);
		}

        /**
		 * switch to previous weapon (or no item)
		 * all not being currently worn will be removed (i.e. their visual component)
		 * this only affects the visual representation but still impacts
		 * calculation of total weight and other attributes
		 */
        public void SwitchToPreviousWeapon()
        {
			// While the agent has any shield this steps through the shields instead of the
			// weapons, and unequips the shield after the last one.
			if (Shields.Count > 0)
			{
				// IndexOf gives -1 when no shield is equipped, so the step goes to Shields[0].
				int idx = Shields.IndexOf(ShieldEquipped);

				if (idx == Shields.Count - 1)
				{
					UnequipItem(ShieldEquipped);
					return;
				}
				ShieldInstance newShield = Shields[(idx + 1)];
				EquipItem(newShield);
			}
			else {
				int idx = Weapons.IndexOf(WeaponEquipped);

				AbstractWeaponInstance newWeapon = (WeaponEquipped == null || idx == 0 ? Weapons.LastOrDefault() : Weapons[(idx - 1)]);
				if (newWeapon == null || newWeapon == WeaponEquipped)
					return;

				EquipItem(newWeapon);
        }
		}

        public void EquipItem(AbstractItemInstance item){
			AbstractWeaponInstance weapon = item as AbstractWeaponInstance;
			ShieldInstance shield = item as ShieldInstance;

			if(weapon != null){
				if(WeaponEquipped != null)
					WeaponEquipped.Despawn();
				// Only one-handed weapons and spears can be held alongside a shield; any other
				// weapon drops the equipped shield.
				if ( ShieldEquipped != null && weapon.WeaponType != WeaponType.OneHand && weapon.WeaponType != WeaponType.Spear ) {
					ShieldEquipped.Despawn();
					ShieldEquipped = null;
				}
				WeaponEquipped = weapon;
				WeaponEquipped.Spawn();
			} else if(shield != null){
				if(ShieldEquipped != null)
					ShieldEquipped.Despawn();
				if ( WeaponEquipped != null && WeaponEquipped.WeaponType != WeaponType.OneHand && WeaponEquipped.WeaponType != WeaponType.Spear ) {
					WeaponEquipped.Despawn();
					WeaponEquipped = null;
				}
				ShieldEquipped = shield;
				ShieldEquipped.Spawn();
			}

			// The combat handler is rebuilt after every change, because the combat type depends on
			// the weapon and shield now held.
			_data.Combat.SpecificCombat.Destroy();
			_data.Combat.SetCombatType();
			if(Network.IsServer)
				ItemsSynchronizer.EquipItem.SendToInitializedClientsExcludeServer(Agent.Id, item.InstanceId, true);
		}

		public void UnequipItem(AbstractItemInstance item){
			AbstractWeaponInstance weapon = item as AbstractWeaponInstance;
			ShieldInstance shield = item as ShieldInstance;

			if(weapon != null && WeaponEquipped == weapon){
				WeaponEquipped.Despawn();
				WeaponEquipped = null;
			}else if(shield != null && ShieldEquipped == shield){
				// Arrows stuck in the shield are separate model instances on the agent and are
				// removed before the shield itself despawns.
				foreach(EntityModelId modelId in ArrowsInShield){
					Agent.Entity.RemoveModelInstance(Agent.Entity.FindModelInstance(modelId));
				}
				ShieldEquipped.Despawn();
				ShieldEquipped = null;
			}

			_data.Combat.SpecificCombat.Destroy();
			_data.Combat.SetCombatType();

			if(Network.IsServer)
				ItemsSynchronizer.EquipItem.SendToInitializedClientsExcludeServer(Agent.Id, item.InstanceId, false);
		}
		/**
		 * get total weight of all equipped items (including worn clothes)
		 *
		 * @return total weight of items in the inventory
		 */
		public float GetTotalWeight(){
			return AllItems.Sum(instance => {
				if(!instance.Blueprint.Type.IsArmor())
					return instance.Weight;

				float sum = 0;
				foreach(Tuple<AbstractItemPart, int> parts in instance.Blueprint.Parts.Values){
					// Armour weight is reduced by the armour skill; for example weight 10 with a
					// reduction of 0.3 counts as 7.
					sum += parts.Item1.Weight*(1 - CalcArmorReductionForItem(parts.Item1));
				}
				return sum;
			});
		}

		/**
		 * get total encumbrance of all equipped items (including worn clothes)
		 *
		 * @return total encumbrance of items in the inventory
		 */
		public float GetTotalEncumbrance(){
			return AllItems.Sum(instance => {
				if(!instance.Blueprint.Type.IsArmor())
					return instance.Encumbrance;

				float sum = 0;
				foreach(Tuple<AbstractItemPart, int> parts in instance.Blueprint.Parts.Values){
					sum += parts.Item1.Encumbrance*(1 - CalcArmorReductionForItem(parts.Item1));
				}
				return sum;
			});
		}

		/**
		 * get total encumbrance of all equipped items (including worn clothes)
		 *
		 * @return total encumbrance of items in the inventory
		 */
		public float GetTotalFlatEncumbrance(){
			// Same total as GetTotalEncumbrance but without the skill reduction on armour parts.
			return AllItems.Sum(instance => {
				if(!instance.Blueprint.Type.IsArmor())
					return instance.Encumbrance;

				float sum = 0;
				foreach(Tuple<AbstractItemPart, int> parts in instance.Blueprint.Parts.Values){
					sum += parts.Item1.Encumbrance;
				}
				return sum;
			});
		}

		/// <summary>
		/// Fabric, leather and padded give 0.2 per skill point, up to 0.6; mail gives 0.1 per point
		/// above 1, up to 0.3; metal gives 0.1 per point above 2, not capped. At skill 0 the mail
		/// formula gives -0.1, which raises weight.
		/// </summary>
		private float CalcArmorReductionForItem(AbstractItemPart item){
			int armorSkill = Agent.Get<HumanAgentData>().CombatSkills[Common.Common.CombatSkills.Armoring];

			SoundRules.SoundMaterial soundMaterial = item.SoundMaterial;
			switch(soundMaterial){
				case SoundRules.SoundMaterial.Fabric:
				case SoundRules.SoundMaterial.Leather:
				case SoundRules.SoundMaterial.Padded:
					return Math.Min(0.6f, armorSkill*0.2f);
				case SoundRules.SoundMaterial.Mail:
					return Math.Min(0.3f, (armorSkill - 1)*0.1f);
				case SoundRules.SoundMaterial.Metal:
					return Math.Max(0, (armorSkill - 2)*0.1f);
				case SoundRules.SoundMaterial.Undefined:
				case SoundRules.SoundMaterial.Wood:
				case SoundRules.SoundMaterial.Body:
					Sdk.Internals.Game.Message("Weird sound material for armor: " + item.Key + ", " + soundMaterial, uint.MaxValue);
					return 0;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
		[System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
		public bool ShouldDisplayProjectileCount() {
			return false;
		}

		public override string ToString() {
			return "";
		}
	}
}
