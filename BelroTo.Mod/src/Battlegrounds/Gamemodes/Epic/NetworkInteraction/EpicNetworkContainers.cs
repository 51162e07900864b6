/*
 * Defines the network messages that let a player open a world container, move items and resources
 * between their agent and that container, and keep every other viewer's copy in step. The
 * constructor creates one instance of each nested action and publishes it through a static
 * property, so those properties stay null until an EpicNetworkContainers has been built. The
 * server handles StartInteraction by checking range and ownership, registering the agent with the
 * container and sending SetContents. Transfers are applied on the server: rejected ones are
 * answered with SyncContents, and accepted ones are echoed to the other agents at that container
 * through AddItemContainer, RemoveItemContainer or RemoveOrAddResourceContainer, which clients
 * apply to their CurrentContainer.
 */
using System;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props;
using BelroTo.Sdk.Internals.Network;
using Player = BelroTo.Sdk.Internals.Network.Player;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction
{
	class EpicNetworkContainers
	{
		public EpicNetworkContainers()
		{
			AddItemContainer = new AddItemContainerNetworkAction();
			RemoveItemContainer = new RemoveItemContainerNetworkAction();
			RemoveOrAddResourceContainer = new RemoveOrAddResourceContainerNetworkAction();
			SetContents = new SetContentsNetworkAction();
			StartInteraction = new StartInteractionNetworkAction();
			StopInteraction = new StopInteractionNetworkAction();
			TransferItem = new TransferItemNetworkAction();
			TransferResource = new TransferResourceNetworkAction();
		}

		/// <summary>
		/// Set by the instance constructor, so each later construction replaces all eight
		/// instances.
		/// </summary>
		public static AbstractNetmsgAction SetContents { get; private set; }
		public static AbstractNetmsgAction TransferItem { get; private set; }
		public static AbstractNetmsgAction TransferResource { get; private set; }
		public static AbstractNetmsgAction AddItemContainer { get; private set; }
		public static AbstractNetmsgAction RemoveItemContainer { get; private set; }
		public static AbstractNetmsgAction RemoveOrAddResourceContainer { get; private set; }
		public static AbstractNetmsgAction StartInteraction { get; private set; }
		public static AbstractNetmsgAction StopInteraction { get; private set; }

		/// <summary>
		/// Client-side snapshot of a container, carrying the full item list and resource list that
		/// the server sends after a successful StartInteraction.
		/// </summary>
		class SetContentsNetworkAction : AbstractNetmsgAction
		{
			private readonly ListNetworkElement<EpicItem> _items;
			private readonly ListNetworkElement<EpicResource> _resources;

			public SetContentsNetworkAction()
			{
				// The list is owned by this action, while each per-entry element is built with a
				// null owner.
				_items = new ListNetworkElement<EpicItem>(this, 8,
					new GenericTransmissionTypeNetworkElement<EpicItem>(null));
				_resources = new ListNetworkElement<EpicResource>(this, 8,
					new EpicResourceNetworkElement(null, 16));
			}

			public override string Name
			{
				get { return "SetContentsContainer"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				// Only clients apply snapshots; receiving one on the server connection throws.
				if (connection == NetmsgConnection.Server)
					throw new Exception("Client-only method");

				// Replaces the whole local contents, then raises the change callback; the null
				// check skips the callback when nobody has subscribed.
				Controllers.EpicControllers.Containers.CurrentContainer.SetContents(_items.Value, _resources.Value);

				if (EpicControllers.Containers.OnCurrentContainerContentsChanged != null)
					EpicControllers.Containers.OnCurrentContainerContentsChanged();
			}

		}

		/// <summary>
		/// Server handler for a request to move one item, identified by id, into the container
		/// (flag true) or out of it (flag false), using the container the sender's agent is
		/// interacting with.
		/// </summary>
		class TransferItemNetworkAction : AbstractNetmsgAction
		{
			private readonly LongNetworkElement _itemId;
			private readonly BoolNetworkElement _toContainer;

			public TransferItemNetworkAction()
			{
				_itemId = new LongNetworkElement(this, 64);
				_toContainer = new BoolNetworkElement(this);
			}

			public override string Name
			{
				get { return "transferItemContainer"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				var epicAgent = EpicHelper.GetEpicAgent(sender);
				var container = EpicControllers.Containers.GetContainerForAgent(epicAgent);

				if (_toContainer.Value)
				{
					// The id must match one of the agent's own items. An unknown id or a refused
					// add resends the real contents to the sender instead of moving anything.
					var agentItem = epicAgent.ContainedItems.FirstOrDefault(epicItem => epicItem.Id == _itemId.Value);

					if (agentItem == null || !container.CanAddItem(epicAgent, agentItem))
					{
						container.SyncContents(epicAgent);
						return;
					}

					// The item is taken from the agent before it is added to the container, so at
					// no point after this step do both hold it.
					epicAgent.RemoveItem(agentItem);
					container.AddItem(epicAgent, agentItem);

					// Other agents at the same container are told about the new item; the sender
					// is skipped because its own client made the move.
					foreach (var epicCharacter in EpicControllers.Containers.GetAgentsForContainers(container))
					{
						if (epicCharacter == epicAgent)
							continue;

						EpicNetworkContainers.AddItemContainer.SendToClient(epicCharacter.Player.EnginePlayer, agentItem);
					}

					return;
				}

				// Out direction: the id is looked up among the container's items, with the same
				// resync on failure.
				var item = container.Items.FirstOrDefault(epicItem => epicItem.Id == _itemId.Value);

				if (item == null || !container.CanRemoveItem(epicAgent, item))
				{
					container.SyncContents(epicAgent);
					return;
				}

				container.RemoveItem(epicAgent, item);
				epicAgent.AddItem(item);

				foreach (var epicCharacter in EpicControllers.Containers.GetAgentsForContainers(container))
				{
					if (epicCharacter == epicAgent)
						continue;

					// The long id is narrowed to int to fit the 32-bit id element that
					// RemoveItemContainerNetworkAction reads.
					EpicNetworkContainers.RemoveItemContainer.SendToClient(epicCharacter.Player.EnginePlayer,
						(int)_itemId.Value);
				}
			}
		}

		/// <summary>
		/// Server handler for moving an amount of a resource between the agent and its container,
		/// in the direction given by the flag.
		/// </summary>
		class TransferResourceNetworkAction : AbstractNetmsgAction
		{
			private readonly EpicResourceNetworkElement _resource;
			private readonly BoolNetworkElement _toContainer;

			public TransferResourceNetworkAction()
			{
				_resource = new EpicResourceNetworkElement(this, 16);
				_toContainer = new BoolNetworkElement(this);
			}

			public override string Name
			{
				get { return "transferResourceContainer"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				// Receiving this on a client connection throws.
				if (connection == NetmsgConnection.Client)
					throw new Exception("server-only method");

				var resource = _resource.Value;
				var toContainer = _toContainer.Value;
				var epicAgent = EpicHelper.GetEpicAgent(sender);
				var container = connection == NetmsgConnection.Server
					? EpicControllers.Containers.GetContainerForAgent(epicAgent)
					: EpicControllers.Containers.CurrentContainer;

				if (toContainer)
				{
					// Short-circuit order matters: the agent's resources are only taken after the
					// container has agreed to accept them. A false return from RemoveResource also
					// aborts with a resync.
					if (!container.CanAddResource(epicAgent, resource) || !epicAgent.RemoveResource(resource))
					{
						container.SyncContents(epicAgent);
						return;
					}

					container.AddResource(epicAgent, resource);
				}
				else
				{
					// The container is first asked whether removal is allowed and then performs
					// it; either refusal leaves the agent unchanged and resyncs the sender.
					if (!container.CanRemoveResource(epicAgent, resource) ||
					    !container.RemoveResource(epicAgent, resource))
					{
						container.SyncContents(epicAgent);
						return;
					}

					epicAgent.AddResource(resource);
				}

				// Both directions end here. Other viewers receive the same resource and flag,
				// which RemoveOrAddResourceContainerNetworkAction reads as add (true) or remove
				// (false).
				foreach (var epicCharacter in EpicControllers.Containers.GetAgentsForContainers(container))
				{
					if (epicCharacter == epicAgent)
						continue;

					EpicNetworkContainers.RemoveOrAddResourceContainer.SendToClient(
						epicCharacter.Player.EnginePlayer, resource, toContainer);
				}
			}
		}

		/// <summary>
		/// Client handler that mirrors another agent's deposit into the local CurrentContainer,
		/// passing null as the agent.
		/// </summary>
		class AddItemContainerNetworkAction : AbstractNetmsgAction
		{
			private readonly GenericTransmissionTypeNetworkElement<EpicItem> _item;

			public AddItemContainerNetworkAction()
			{
				_item = new GenericTransmissionTypeNetworkElement<EpicItem>(this);
			}

			public override string Name
			{
				get { return "AddItemContainer"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				Controllers.EpicControllers.Containers.CurrentContainer.AddItem(null, _item.Value);
			}
		}

		/// <summary>
		/// Client handler that removes the item with the given id from CurrentContainer, also
		/// passing a null agent.
		/// </summary>
		class RemoveItemContainerNetworkAction : AbstractNetmsgAction
		{
			private readonly IntNetworkElementBits _itemId;

			public RemoveItemContainerNetworkAction()
			{
				_itemId = new IntNetworkElementBits(this, 32);
			}

			public override string Name
			{
				get { return "RemoveItemContainer"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				Controllers.EpicControllers.Containers.CurrentContainer.RemoveItemById(null, _itemId.Value);
			}
		}

		class RemoveOrAddResourceContainerNetworkAction : AbstractNetmsgAction
		{
			private readonly BoolNetworkElement _add;
			private readonly EpicResourceNetworkElement _resource;

			public RemoveOrAddResourceContainerNetworkAction()
			{
				// The resource element is created first and the flag second, matching the argument
				// order of the SendToClient call in TransferResourceNetworkAction.
				_resource = new EpicResourceNetworkElement(this, 16);
				_add = new BoolNetworkElement(this);
			}

			public override string Name
			{
				get { return "RemoveOrAddResourceContainer"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				var currentContainer = Controllers.EpicControllers.Containers.CurrentContainer;

				if (_add.Value)
				{
					currentContainer.AddResource(null, _resource.Value);
					return;
				}

				currentContainer.RemoveResource(null, _resource.Value);
			}
		}


		/// <summary>
		/// Sent by a client to open the container prop at a grid, tile and prop index. The server
		/// answers either with StopInteraction or with SetContents. The same message received on a
		/// client makes local gameplay start interacting with that prop.
		/// </summary>
		class StartInteractionNetworkAction : AbstractNetmsgAction
		{
			private readonly SByteNetworkElement _gridId;
			private readonly IntNetworkElementBits _propId;
			private readonly ShortNetworkElement _tileId;

			public StartInteractionNetworkAction()
			{
				_gridId = new SByteNetworkElement(this, 3);
				_tileId = new ShortNetworkElement(this, 16);
				_propId = new IntNetworkElementBits(this, 8);
			}

			public override string Name
			{
				get { return "StartInteractionContainer"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if (connection == NetmsgConnection.Server)
				{
					var propGridCellObject = Grid.PropGrid.GetProp(_gridId.Value, _tileId.Value, _propId.Value);
					// The prop is cast to EpicContainerProp, so a prop of another type throws at
					// the cast rather than at the null check below.
					var container = ((EpicContainerProp) propGridCellObject.Prop).Container;

					if (container == null)
						throw new Exception("Couldn't find container for prop");

					var epicAgent = EpicHelper.GetEpicAgent(sender);

					// The request is refused if the agent's origin is more than 5 units from the
					// prop's 2D box (5.5 away fails, 4 passes) or if the ownership grid says the
					// prop belongs to another player. A refusal tells the client to stop.
					if (GeomHelper.DistanceFromPointToPolygon2D(epicAgent.PositionOrigin,
						    PropsHelper.GetPropBox(propGridCellObject.Blueprint,
							    propGridCellObject.Position.GetGlobalTransform())) > 5f ||
					    Grid.OwnershipGrid.BelongsToSomeoneElse(propGridCellObject, epicAgent.Player))
					{
						EpicNetworkContainers.StopInteraction.SendToClient(sender);
						return;
					}

					EpicControllers.Containers.StartInteractionWithContainer(EpicHelper.GetEpicAgent(sender), container,
						propGridCellObject);

					// Home props also take the agent inside. ToList then sends copies of the
					// current item and resource collections.
					if (propGridCellObject.PropType.HasGroup(Types.GroupType.GroupHome))
						((HomeProp) propGridCellObject.Prop).EnterCharacter(epicAgent);

					EpicNetworkContainers.SetContents.SendToClient(sender, container.Items.ToList(),
						container.Resources.ToList());

					return;
				}

				if (connection == NetmsgConnection.Client)
				{
					var propGridCellObject = Grid.PropGrid.GetProp(_gridId.Value, _tileId.Value, _propId.Value);
					Client.EpicClientGameplay.Gameplay.InteractWithContainer(propGridCellObject);
				}
			}
		}

		class StopInteractionNetworkAction : AbstractNetmsgAction
		{
			public override string Name
			{
				get { return "StopInteractionContainer"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				// Server side: ends every interaction of the sender's agent and moves the agent
				// out of any prop it is inside, which covers the home-prop entry made by
				// StartInteraction.
				if (connection == NetmsgConnection.Server)
				{
					var epicCharacter = EpicHelper.GetEpicAgent(sender);

					EpicControllers.Containers.StopInteractionsForAgent(epicCharacter);

					if(epicCharacter.InsideProp != null)
						epicCharacter.SwitchToInsideProp(null);

					return;
				}

				// Client side, which is also reached when the server refuses a StartInteraction
				// request.
				EpicControllers.Containers.StopInteractionClient();
			}
		}
	}
}
