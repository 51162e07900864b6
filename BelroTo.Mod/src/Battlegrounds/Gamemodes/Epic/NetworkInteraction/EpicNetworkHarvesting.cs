/*
 * Defines the network messages for harvesting. A client asks the server to start harvesting either
 * a prop on the grid or a harvesting action given by index. Either side can send StopHarvesting;
 * the connection value picks whether the server stops the sender's active character or the client
 * stops its own harvesting. The server reports results with FinishHarvesting, which adds the
 * resources on the client and shows a message. As in the other network classes, the constructor
 * fills the static properties that senders use.
 */
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
using static BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers.EpicControllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction
{
    internal class EpicNetworkHarvesting
    {
        public EpicNetworkHarvesting()
        {
            FinishHarvesting = new FinishHarvestingNetworkAction();
            StartHarvestingAction = new StartHarvestingActionNetworkAction();
            StartHarvestingProp = new StartHarvestingPropNetworkAction();
            StopHarvesting = new StopHarvestingNetworkAction();
        }

        public static AbstractNetmsgAction StartHarvestingProp { get; private set; }
        public static AbstractNetmsgAction StartHarvestingAction { get; private set; }
        public static AbstractNetmsgAction StopHarvesting { get; private set; }
        public static AbstractNetmsgAction FinishHarvesting { get; private set; }

        private class StartHarvestingPropNetworkAction : AbstractNetmsgAction
        {
            private readonly SByteNetworkElement _gridId;
            private readonly IntNetworkElementBits _propId;
            private readonly ShortNetworkElement _tileId;

            public StartHarvestingPropNetworkAction()
            {
                // The prop is addressed by three values (grid, tile and prop index), which
                // PropGrid.GetProp resolves on the receiving side.
                _gridId = new SByteNetworkElement(this, 3, 0);
                _tileId = new ShortNetworkElement(this, 16, 0);
                _propId = new IntNetworkElementBits(this, 8, 0);
            }

            public override string Name { get { return "startHarvestingProp"; } }

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                var gridId = _gridId.Value;
                var tileId = _tileId.Value;
                var propId = _propId.Value;
                var prop = PropGrid.GetProp(gridId, tileId, propId);
                // Harvesting starts for the sender's currently active character, which may be null
                // if none has been activated.
                var character = BelroTo.EpicMode.Server.GetEpicPlayer(sender).ActiveCharacter;
                EpicControllers.Harvesting.StartHarvesting(character, prop);
            }
        }

        private class StartHarvestingActionNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _actionId;

            public StartHarvestingActionNetworkAction()
            {
                _actionId = new IntNetworkElementBits(this, 16, 0);
            }

            public override string Name { get { return "startHarvestingAction"; } }

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                var actionId = _actionId.Value;
                // The received number is used directly as an index into HarvestingActions, so it
                // must be a valid index on the receiving side.
                var action = EpicTypesClasses.Self.HarvestingActions[actionId];
                // The character here comes from EpicHelper.GetEpicAgent, not from the
                // ActiveCharacter lookup that the other handlers use.
                var character = EpicHelper.GetEpicAgent(sender);
                EpicControllers.Harvesting.StartHarvesting(character, action);
            }
        }

        private class StopHarvestingNetworkAction : AbstractNetmsgAction
        {
            public override string Name { get { return "stopHarvesting"; } }

            /// <summary>
            /// One message type serves both directions, and the connection value decides which
            /// branch runs.
            /// </summary>
            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Server)
                {
                    var character = BelroTo.EpicMode.Server.GetEpicPlayer(sender).ActiveCharacter;
                    // The sender's active character is resolved, and harvesting stops for that
                    // agent only.
                    EpicControllers.Harvesting.StopHarvestingForAgent(character);
                }
                else
                {
                    EpicControllers.Harvesting.StopHarvestingClient();
                }
            }
        }

        private class FinishHarvestingNetworkAction : AbstractNetmsgAction
        {
            private readonly ListNetworkElement<EpicResource> _resources;

            public FinishHarvestingNetworkAction()
            {
                // Each resource in the list is read through an EpicResourceNetworkElement created
                // with a null owner, which acts as the per-item element for the list.
                _resources = new ListNetworkElement<EpicResource>(this, 8, new EpicResourceNetworkElement(null, 16));
            }

            public override string Name { get { return "finishHarvesting"; } }

            /// <summary>
            /// Runs on the client. The resources always go to the local MyCharacter, whatever the
            /// sender is.
            /// </summary>
            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                var resources = _resources.Value;
                var agent = EpicClientController.Self.MyCharacter;
                resources.ForEach(resource => agent.AddResource(resource));
                // Local harvesting stops before the message is chosen, so it ends whether or not
                // anything was gained.
                EpicControllers.Harvesting.StopHarvestingClient();
                // An empty list counts as a failed harvest. With two resources, their
                // ShortDescription texts are joined with a comma after "You harvested ".
                if (resources.Count == 0)
                {
                    GeneralClientMessages.AddMessage("Harvesting failed", GuiColor.Red);
                }
                else {
                    GeneralClientMessages.AddMessage("You harvested " + string.Join(",", resources.Select(resource => resource.ShortDescription())), GuiColor.YellowGreen);
                }
            }
        }
    }
}
