using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BelroTo.Mod;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;


namespace BelroTo.Mod{

	/**
	 * general item
	 */
	abstract class AbstractItemInstance {
		public int InstanceId { get; set; }
		public Agent Agent { get; set; }
		public bool Spawned { get; set; }

		protected AbstractItemInstance() { }

		/**
		 * check if the item contains the given body id
		 *
		 * @param bodyId Id to search for
		 * @return TRUE if any contained bodypart contains the id else false
		 */
		public bool HasAttachment(EntityBodyId bodyId){
			// Searches every part instance that belongs to this item.
			return Parts.Any(instance => instance.HasBody(bodyId));
		}

		public List<AbstractPartInstance> Parts = new List<AbstractPartInstance>();

		public abstract void SendToNewPlayer(Player player);
		public abstract void Spawn();
		public abstract void AddToInventory(AgentItems inventory, bool spawnIfPossible = true);
		public abstract void RemoveFromInventory(AgentItems inventory);

		/**
		 * item weight
		 */
		public abstract float Weight { get; }
		/**
		 * item encumberance
		 */
		public abstract float Encumbrance { get; }
		/**
		 * get the underlying base class of this instance
		 */
		public abstract AbstractItemBlueprint Blueprint { get; }
	}


	/**
	 * general item with support for referencing the base class
	 */
	abstract class AbstractItemInstance<TBlueprint> : AbstractItemInstance where TBlueprint : AbstractItemBlueprint {
		protected readonly TBlueprint BaseItem;
		protected float Coefficient;

		/// <summary>
		/// Creates one part instance per blueprint part, passing along the number stored with that
		/// part.
		/// </summary>
		protected AbstractItemInstance(TBlueprint baseItem){
			BaseItem = baseItem;

			Coefficient = 1;
			foreach(KeyValuePair<ItemPartEnum, Tuple<AbstractItemPart, int>> pair in baseItem.Parts){
				Parts.Add(pair.Value.Item1.CreateInstance(pair.Value.Item2));
			}
		}
		/**
		 * set a color for all parts of this item that support it
		 * only visual component will be affected
		 *
		 * @param color (A)RGB color value
		 */
		public virtual void SetColor(uint color){
			foreach(AbstractPartInstance instance in Parts){
				instance.SetColor(Agent, color);
			}
		}

		/**
		 * get underlying base blueprint
		 *
		 * @return base blueprint of this part
		 */
		public TBlueprint GetBaseItem(){
			return BaseItem;
		}

		public override AbstractItemBlueprint Blueprint { get { return BaseItem; } }

		public override void Spawn(){
			foreach(AbstractPartInstance instance in Parts){
				instance.Spawn(Agent);
			}

			Spawned = true;
		}
		/**
		 * tint parts that support it with the team color
		 */
		public void TintWithTeamColor(){
			// Does nothing on a dedicated server, or when the agent has no player data or the team
			// has no colour.
			if(Game.IsDedicatedServer || Agent.Get<HumanAgentData>().PlayerData?.Team.Color == null)
				return;

			foreach(AbstractPartInstance instance in Parts.Where(instance => instance.Tintable)){
				instance.SetColor(Agent, Agent.Get<HumanAgentData>().PlayerData.Team.Color.Value);
			}
		}
		/**
		 * force remove this item from the underlying visual component
		 * (use with care because this will not have any effect if the item
		 * was not spawned in the visual beforehand)
		 */
		public virtual void Despawn(){
			// An agent id of -1 means the agent is not valid; the parts are left in place and
			// Spawned keeps its value.
			if(Agent.Id != -1){
				foreach(AbstractPartInstance instance in Parts){
					instance.Despawn(Agent);
				}
				Spawned = false;
			} else {
				Game.Message( "Could not destroy " + BaseItem.Type + " as agent is invalid.", uint.MaxValue );
			}
		}

		public override void SendToNewPlayer(Player player){
			SendAddToPlayer(player);
		}

		protected void SendAddToAll(){
			ItemsSynchronizer.AddItem.SendToInitializedClientsExcludeServer(Agent.Id, BaseItem, InstanceId, Spawned);
		}

		protected void SendAddToPlayer(Player player){
			ItemsSynchronizer.AddItem.SendToClient(player, Agent.Id, BaseItem, InstanceId, Spawned);
		}

		protected void SendRemoveToAll(){
			ItemsSynchronizer.RemoveItem.SendToInitializedClientsExcludeServer(Agent.Id, InstanceId);
		}

		public override float Weight{
			get { return BaseItem.Weight; }
		}
		public override float Encumbrance{
			get { return BaseItem.Encumbrance; }
		}

		public override string ToString() {
			return "Custom item";
		}
	}

	/**
	 * abstract ingame instance of a weapon base instance
	 */
	abstract class AbstractWeaponInstance : AbstractItemInstance<AbstractWeaponBlueprint> {
		private readonly int _speed;

		protected AbstractWeaponInstance( AbstractWeaponBlueprint baseItem ) : base( baseItem ){
			// Speed is worked out once at construction, so a later change to Coefficient has no
			// effect on it.
			_speed = (int) (BaseItem.Speed*Coefficient);
		}

		public int Speed { get { return _speed; } }

		public WeaponType WeaponType { get { return BaseItem.WeaponType; } }

		public override void AddToInventory(AgentItems inventory, bool spawnIfPossible = true){
			inventory.Weapons.Add( this );
			// Equips the new weapon automatically only if no weapon is held; both sides of & are
			// always evaluated.
			if(inventory.WeaponEquipped == null & spawnIfPossible){
				// A weapon that cannot be used with a shield takes the equipped shield out of the
				// inventory, not just its visuals.
				if ( inventory.ShieldEquipped != null && WeaponType != WeaponType.OneHand && WeaponType != WeaponType.Spear ) {
					inventory.ShieldEquipped.RemoveFromInventory( inventory );
				}

				inventory.WeaponEquipped = this;
				if ( inventory.IsSpawned ) {
					Spawn();
					// Only the server broadcasts, and only for spawned items; unspawned state
					// reaches clients through SendToNewPlayer.
					if (Network.IsServer)
						SendAddToAll();
				}

				inventory.Agent.Get<HumanAgentData>().Combat.SetCombatType();
			}
		}

		public override void RemoveFromInventory(AgentItems inventory){
			inventory.Weapons.Remove(this);
			if(Spawned)
				Despawn();
			if(inventory.WeaponEquipped == this){
				inventory.WeaponEquipped = null;
				inventory.Agent.Get<HumanAgentData>().Combat.SetCombatType();
			}

			if(Network.IsServer && inventory.IsSpawned)
				SendRemoveToAll();
		}
	}

	/**
	 * ingame armor instance of an armor blueprint
	 */
	class ArmorInstance : AbstractItemInstance<AbstractArmorBlueprint> {
		private readonly Dictionary<ArmorArea, ArmorStats> _armorValues;

		public ArmorInstance(AbstractArmorBlueprint baseItem) : base(baseItem){
			// Copies the dictionary, but the ArmorStats values themselves are scaled in place by
			// the loop below.
			_armorValues = new Dictionary<ArmorArea, ArmorStats>(BaseItem.ArmorValues);
			foreach(KeyValuePair<ArmorArea, ArmorStats> pair in _armorValues){
				pair.Value.Padded = (int) (pair.Value.Padded*Coefficient);
				pair.Value.Mail = (int) (pair.Value.Mail*Coefficient);
				pair.Value.Plate = (int) (pair.Value.Plate*Coefficient);
			}
		}

		public ArmorSlot Slot { get { return BaseItem.Slot; } }

		public Dictionary<ArmorArea, ArmorStats> ArmorValues { get { return _armorValues; } }

		public override void AddToInventory(AgentItems inventory, bool spawnIfPossible = true){
			// When spawnIfPossible is false the armour is not placed in a slot, yet it is still
			// spawned if the inventory is spawned.
			if(spawnIfPossible){
				ArmorInstance armorInstance;
				// A slot holds one piece, so any armour already in it is removed first.
				if(inventory.Armor.TryGetValue(Slot, out armorInstance))
					armorInstance.RemoveFromInventory(inventory);
				inventory.Armor.Add(Slot, this);
			}

			if(inventory.IsSpawned){
				Spawn();
				if(Network.IsServer)
					SendAddToAll();
			}
		}

		public override void RemoveFromInventory(AgentItems inventory){
			if(inventory.IsSpawned)
				Despawn();
			inventory.Armor.Remove(Slot);
			if(Network.IsServer && inventory.IsSpawned)
					SendRemoveToAll();
		}

		public override string ToString() {
			StringBuilder sb = new StringBuilder();
			foreach(KeyValuePair<ArmorArea, ArmorStats> pair in ArmorValues){
				sb.Append(pair.Key + ": " + pair.Value + "\n");
			}
			return sb.ToString();
		}
	}

}
