/*
 * Defines the server-to-client messages that update a client's copy of each human agent's model,
 * inventory, equipment and shield. Constructing ItemsSynchronizer creates one instance of each
 * message and publishes it through the static properties. Those properties stay null until the
 * constructor has run, and a later construction replaces them. Each message registers its fields
 * by passing itself to the element constructors. Every handler rejects any direction other than
 * server-to-client, looks up the agent by id and changes its HumanAgentData. Items are addressed
 * by their instance id within the agent's inventory.
 */
using System;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
	internal class ItemsSynchronizer
	{
		/// <summary>
		/// Item instance ids are sent in this many bits; 8 bits allow 256 distinct values.
		/// </summary>
		public const int ItemInstanceIdBits = 8;

		public static AbstractNetmsgAction SetCharModel { get; private set; }
		public static AbstractNetmsgAction AddItem { get; private set; }
		public static AbstractNetmsgAction RemoveItem { get; private set; }
		public static AbstractNetmsgAction SpawnEverything { get; private set; }
		public static AbstractNetmsgAction SetShieldHp { get; private set; }
		public static AbstractNetmsgAction EquipItem { get; private set; }

		public ItemsSynchronizer()
		{
			AddItem = new AddItemNetworkAction();
			EquipItem = new EquipItemNetworkAction();
			RemoveItem = new RemoveItemNetworkAction();
			SetCharModel = new SetCharModelNetworkAction();
			SetShieldHp = new SetShieldHpNetworkAction();
			SpawnEverything = new SpawnEverythingNetworkAction();
		}

		private class SetCharModelNetworkAction : AbstractNetmsgAction
		{
			private readonly IntNetworkElementBits _agentId;
			private readonly IntNetworkElementBits _modelId;

			public SetCharModelNetworkAction()
			{
				// Agent ids use 11 bits (2048 values), and model ids use a full 32 bits.
				_agentId = new IntNetworkElementBits(this, 11);
				_modelId = new IntNetworkElementBits(this, 32);
			}

			public override string Name
			{
				get
				{
					return "SetCharModel";
				}
			}

			public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
			{
				// The same guard appears in every handler in this class; any other direction
				// throws.
				if (connection != NetmsgConnection.ServerToClient)
				{
					throw new Exception("Client-only method");
				}
				Sdk.Internals.Agent agent = Sdk.Internals.World.GetAgentById(_agentId.Value);
				HumanAgentData humanAgentData = agent.Get<HumanAgentData>();
				// The received id is used as a key into ItemModels.ItemModelsListById.
				humanAgentData.CharacterModel = ItemModels.ItemModelsListById[_modelId.Value];
			}
		}

		private class AddItemNetworkAction : AbstractNetmsgAction
		{
			private readonly IntNetworkElementBits _agentId;
			private readonly ItemBlueprintNetworkElement _blueprint;
			private readonly IntNetworkElementBits _instanceId;
			private readonly BoolNetworkElement _spawned;

			public AddItemNetworkAction()
			{
				_agentId = new IntNetworkElementBits(this, 11);
				_blueprint = new ItemBlueprintNetworkElement(this);
				_instanceId = new IntNetworkElementBits(this, ItemInstanceIdBits);
				_spawned = new BoolNetworkElement(this);
			}

			public override string Name
			{
				get
				{
					return "AddItem";
				}
			}

			public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
			{
				if (connection != NetmsgConnection.ServerToClient)
				{
					throw new Exception("Client-only method");
				}
				Sdk.Internals.Agent agent = Sdk.Internals.World.GetAgentById(_agentId.Value);
				var hd = agent.Get<HumanAgentData>();
				// A fresh instance is built from the blueprint and given the server's id, so later
				// RemoveItem and EquipItem messages can find it with GetById.
				AbstractItemInstance itemInstance = _blueprint.Value.CreateInstance();
				itemInstance.InstanceId = _instanceId.Value;
				hd.Inventory.AddItem(itemInstance, _spawned.Value);
			}
		}

		private class RemoveItemNetworkAction : AbstractNetmsgAction
		{
			private readonly IntNetworkElementBits _agentId;
			private readonly IntNetworkElementBits _instanceId;

			public RemoveItemNetworkAction()
			{
				_agentId = new IntNetworkElementBits(this, 11);
				_instanceId = new IntNetworkElementBits(this, ItemInstanceIdBits);
			}

			public override string Name
			{
				get
				{
					return "RemoveItem";
				}
			}

			public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
			{
				if (connection != NetmsgConnection.ServerToClient)
				{
					throw new Exception("Client-only method");
				}
				Sdk.Internals.Agent agent = Sdk.Internals.World.GetAgentById(_agentId.Value);
				var hd = agent.Get<HumanAgentData>();
				// Looks up the instance by the same id that AddItem assigned.
				AbstractItemInstance itemInstance = hd.Inventory.GetById(_instanceId.Value);
				hd.Inventory.RemoveItem(itemInstance);
			}
		}

		private class SpawnEverythingNetworkAction : AbstractNetmsgAction
		{
			private readonly IntNetworkElementBits _agentId;
			private readonly BoolNetworkElement _spawn;

			public SpawnEverythingNetworkAction()
			{
				_agentId = new IntNetworkElementBits(this, 11);
				_spawn = new BoolNetworkElement(this);
			}

			public override string Name
			{
				get
				{
					return "SpawnEverything";
				}
			}

			public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
			{
				if (connection != NetmsgConnection.ServerToClient)
				{
					throw new Exception("Client-only method");
				}
				Sdk.Internals.Agent agent = Sdk.Internals.World.GetAgentById(_agentId.Value);
				var hd = agent.Get<HumanAgentData>();
				// True calls Spawn on the agent data; false removes all of its attachments
				// instead.
				if (_spawn.Value == true)
				{
					hd.Spawn();
				}
				else
				{
					hd.RemoveAllAttachments();
				}
			}
		}

		private class SetShieldHpNetworkAction : AbstractNetmsgAction
		{
			private readonly IntNetworkElementBits _agentId;
			private readonly IntNetworkElementBits _hp;

			public SetShieldHpNetworkAction()
            {
				_agentId = new IntNetworkElementBits(this, 11);
				// HP is sent in 12 bits, which allows 4096 distinct values.
				_hp = new IntNetworkElementBits(this, 12);
			}

			public override string Name
			{
				get
				{
					return "SetShieldHp";
				}
			}

			public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
			{
				if (connection != NetmsgConnection.ServerToClient)
				{
					throw new Exception("Client-only method");
				}
				Sdk.Internals.Agent agent = Sdk.Internals.World.GetAgentById(_agentId.Value);
				var hd = agent.Get<HumanAgentData>();
				// Applies to whichever shield is currently equipped, so the agent is expected to
				// have one.
				var shield = hd.Inventory.ShieldEquipped;
				shield.Hp = _hp.Value;
			}
		}

		private class EquipItemNetworkAction : AbstractNetmsgAction
		{
			private readonly IntNetworkElementBits _agentId;
			private readonly IntNetworkElementBits _instanceId;
			private readonly BoolNetworkElement _equip;

			public EquipItemNetworkAction()
			{
				_agentId = new IntNetworkElementBits(this, 11);
				_instanceId = new IntNetworkElementBits(this, ItemInstanceIdBits);
				_equip = new BoolNetworkElement(this);
			}

			public override string Name
			{
				get
				{
					return "EquipItem";
				}
			}

			public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
			{
				if (connection != NetmsgConnection.ServerToClient)
				{
					throw new Exception("Client-only method");
				}
				Sdk.Internals.Agent agent = Sdk.Internals.World.GetAgentById(_agentId.Value);
				var hd = agent.Get<HumanAgentData>();
				AbstractItemInstance itemInstance = hd.Inventory.GetById(_instanceId.Value);
				// The flag chooses between equipping and unequipping the same looked-up instance.
				if (_equip.Value == true)
				{
					hd.Inventory.EquipItem(itemInstance);
				}
				else
				{
					hd.Inventory.UnequipItem(itemInstance);
				}
			}
		}
	}
}
