/*
 * Network messages for crafting. Clients ask the server to start crafting, either by hand or at a
 * grid prop, or to abort, and the server reports success or failure back to the client. As in the
 * other message groups, the constructor fills the static properties, which stay null until it
 * runs. Start requests carry an index into EpicTypesClasses.Self.CraftingActions. The server
 * resolves the sender to its agent and hands the chosen action to EpicControllers.Crafting. Both
 * result messages are client-only and both end with StopCraftingClient.
 */
using System;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals.Network;
using Player = BelroTo.Sdk.Internals.Network.Player;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction
{
	public class EpicNetworkCrafting
	{
		public EpicNetworkCrafting()
		{
			AbortCrafting = new AbortCraftingNetworkAction();
			CraftingFailed = new CraftingFailedNetworkAction();
			CraftingSuccess = new CraftingSuccessNetworkAction();
			StartCrafting = new StartCraftingNetworkAction();
			StartProducing = new StartProducingNetworkAction();
		}

		public static AbstractNetmsgAction StartCrafting { get; private set; }
		public static AbstractNetmsgAction StartProducing { get; private set; }
		public static AbstractNetmsgAction AbortCrafting { get; private set; }
		public static AbstractNetmsgAction CraftingSuccess { get; private set; }
		public static AbstractNetmsgAction CraftingFailed { get; private set; }

		class StartCraftingNetworkAction : AbstractNetmsgAction
		{
			private IntNetworkElementBits _actionId;

			public StartCraftingNetworkAction()
			{
				_actionId = new IntNetworkElementBits(this, 10);
			}

			public override string Name
			{
				get { return "StartCrafting"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				var epicAgent = EpicHelper.GetEpicAgent(sender);

				var index = _actionId.Value;
				// Out-of-range indexes are dropped without any reply; for example, 7 is dropped
				// when only 5 actions exist.
				if (index < 0 || index >= EpicTypesClasses.Self.CraftingActions.Count())
					return;

				var craftingAction = EpicTypesClasses.Self.CraftingActions[index];

				// Passes null where StartProducingNetworkAction passes the resolved prop.
				EpicControllers.Crafting.StartCrafting(epicAgent, craftingAction, null);
			}
		}

		/// <summary>
		/// Works like StartCrafting, but is tied to a prop identified by a grid tile id, which
		/// GridHelper.GetProp resolves before crafting starts.
		/// </summary>
		class StartProducingNetworkAction : AbstractNetmsgAction
		{
			private IntNetworkElementBits _actionId;
			private GridTileIdNetworkElement _propId;

			public StartProducingNetworkAction()
			{
				_actionId = new IntNetworkElementBits(this, 10);
				_propId = new GridTileIdNetworkElement(this);
			}

			public override string Name
			{
				get { return "StartProducing"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				var epicAgent = EpicHelper.GetEpicAgent(sender);

				var index = _actionId.Value;
				// The tile id is read before the index check, but it is only resolved after the
				// index has passed that check.
				var gridPropId = _propId.Value;
				if (index < 0 || index >= EpicTypesClasses.Self.CraftingActions.Count())
					return;

				var craftingAction = EpicTypesClasses.Self.CraftingActions[index];
				var resourceGridSpot = GridHelper.GetProp(gridPropId);

				EpicControllers.Crafting.StartCrafting(epicAgent, craftingAction, resourceGridSpot);
			}
		}

		private class AbortCraftingNetworkAction : AbstractNetmsgAction
		{
			public override string Name
			{
				get { return "AbortCrafting"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				// Finds the agent through the server's player record and its active character
				// rather than through EpicHelper, then stops that agent's crafting.
				var player = BelroTo.EpicMode.Server.GetEpicPlayer(sender);
				var epicAgent = player.ActiveCharacter;
				EpicControllers.Crafting.StopCraftingForAgent(epicAgent);
			}
		}

		private class CraftingSuccessNetworkAction : AbstractNetmsgAction
		{
			public override string Name
			{
				get { return "craftingSuccess"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				// Result messages refuse to run anywhere but on a client connection.
				if (connection != NetmsgConnection.Client)
					throw new Exception("Client-only method");

				// Shows the client controller's result text in green-yellow, then leaves the
				// crafting state.
				GeneralClientMessages.AddMessage(BelroTo.EpicMode.ClientController.GetCraftingResultString(), GuiColor.GreenYellow);

				EpicControllers.Crafting.StopCraftingClient();
			}
		}

		private class CraftingFailedNetworkAction : AbstractNetmsgAction
		{
			public override string Name
			{
				get { return "CraftingFailed"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if (connection != NetmsgConnection.Client)
					throw new Exception("Client-only method");

				// A fixed failure text in red, followed by the same crafting-state cleanup as on
				// success.
				GeneralClientMessages.AddMessage("Oops, crafting failed", GuiColor.Red);
				EpicControllers.Crafting.StopCraftingClient();
			}
		}
	}
}
