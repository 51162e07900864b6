/*
 * Defines the server-side network messages for inventory actions on the sender's active character:
 * equip, unequip, drop an item, drop a resource, and pick an item up from the grid. Each handler
 * reads its payload, finds the active character of the sending player, and passes the work to
 * EpicControllers.InventoryManagement, which holds the actual rules. Equip and drop find the item
 * by id among the character's contained items, while unequip receives a whole item object. The
 * constructor fills the static properties through which the client sends these messages.
 */
using System.Linq;
using static BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers.EpicControllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction
{
    internal class EpicNetworkInventoryManagement
    {
        public EpicNetworkInventoryManagement()
        {
            EquipItem = new EquipItemNetworkAction();
            DropItem = new DropItemNetworkAction();
            DropResource = new DropResourceNetworkAction();
            UnequipItem = new UnequipItemNetworkAction();
            PickItem = new PickItemNetworkAction();
        }

        public static AbstractNetmsgAction EquipItem { get; private set; }
        public static AbstractNetmsgAction UnequipItem { get; private set; }
        public static AbstractNetmsgAction DropItem { get; private set; }
        public static AbstractNetmsgAction DropResource { get; private set; }
        /// <summary>
        /// Unlike the other four properties, this one can also be set from outside the class.
        /// </summary>
        public static AbstractNetmsgAction PickItem { get; set; }

        private class EquipItemNetworkAction : AbstractNetmsgAction
        {
            private readonly LongNetworkElement _itemId;

            public EquipItemNetworkAction()
            {
                // The item is sent by id only, and the server looks up its own copy of the item.
                _itemId = new LongNetworkElement(this, 64, 0L);
            }

            public override string Name { get { return "EpicEquipItem"; } }

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                var itemId = _itemId.Value;
                var agent = BelroTo.EpicMode.Server.GetEpicPlayer(sender).ActiveCharacter;
                // First throws if the active character holds no item with this id, so
                // InventoryManagement is never called with a missing item.
                var epicItem = agent.ContainedItems.First(epicItem1 => epicItem1.Id == itemId);
                EpicControllers.InventoryManagement.EquipItem(agent, epicItem);
            }
        }

        private class UnequipItemNetworkAction : AbstractNetmsgAction
        {
            private readonly GenericTransmissionTypeNetworkElement<EpicItem> _item;

            public UnequipItemNetworkAction()
            {
                // Unequip transmits the whole EpicItem, so the controller receives the
                // deserialized object rather than one looked up by id.
                _item = new GenericTransmissionTypeNetworkElement<EpicItem>(this);
            }

            public override string Name { get { return "EpicUnequipItem"; } }

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                var epicItem = _item.Value;
                var agent = BelroTo.EpicMode.Server.GetEpicPlayer(sender).ActiveCharacter;
                EpicControllers.InventoryManagement.UnequipItem(agent, epicItem);
            }
        }

        private class DropItemNetworkAction : AbstractNetmsgAction
        {
            private readonly LongNetworkElement _itemId;

            public DropItemNetworkAction()
            {
                _itemId = new LongNetworkElement(this, 64, 0L);
            }

            public override string Name { get { return "EpicDropItem"; } }

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                var itemId = _itemId.Value;
                var agent = BelroTo.EpicMode.Server.GetEpicPlayer(sender).ActiveCharacter;
                // As with equip, an unknown id throws in First before the drop reaches the
                // controller.
                var epicItem = agent.ContainedItems.First(epicItem1 => epicItem1.Id == itemId);
                EpicControllers.InventoryManagement.DropItem(agent, epicItem);
            }
        }

        private class DropResourceNetworkAction : AbstractNetmsgAction
        {
            public override string Name { get { return "EpicDropResource"; } }

            /// <summary>
            /// There is no payload; which resource is dropped is left entirely to
            /// InventoryManagement.DropResource.
            /// </summary>
            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                var agent = BelroTo.EpicMode.Server.GetEpicPlayer(sender).ActiveCharacter;
                EpicControllers.InventoryManagement.DropResource(agent);
            }
        }

        private class PickItemNetworkAction : AbstractNetmsgAction
        {
            private readonly SByteNetworkElement _gridId;
            private readonly IntNetworkElementBits _propId;
            private readonly ShortNetworkElement _tileId;

            public PickItemNetworkAction()
            {
                // The prop address uses the same three values as harvesting a prop (grid, tile and
                // prop index), resolved by PropGrid.GetProp.
                _gridId = new SByteNetworkElement(this, 3, 0);
                _tileId = new ShortNetworkElement(this, 16, 0);
                _propId = new IntNetworkElementBits(this, 8, 0);
            }

            public override string Name { get { return "EpicPickItem"; } }

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                var prop = PropGrid.GetProp(_gridId.Value, _tileId.Value, _propId.Value);
                var agent = BelroTo.EpicMode.Server.GetEpicPlayer(sender).ActiveCharacter;
                // The resolved prop, whatever it is, goes straight to the controller, and no check
                // happens here.
                EpicControllers.InventoryManagement.PickItem(agent, prop);
            }
        }
    }
}
