/*
 * Handles knock-out and respawn. The server tells a client that its character was knocked out, and
 * the client asks the server to respawn it. The client handler unwinds whatever activity its state
 * machine was in before marking itself NotSpawned. The server handler ignores respawn requests
 * from players whose agent is still alive.
 */
using System;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
using static BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.EpicClientGameplay;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
using BelroTo.Sdk.Internals.Network;
using Player = BelroTo.Sdk.Internals.Network.Player;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction
{
	class EpicNetworkDeadAgents
	{
		public EpicNetworkDeadAgents()
		{
			PlayerKilled = new PlayerKilledNetworkAction();
			SendRespawn = new SendRespawnNetworkAction();
		}

		public static AbstractNetmsgAction PlayerKilled { get; private set; }

		public static AbstractNetmsgAction SendRespawn { get; private set; }

		class PlayerKilledNetworkAction : AbstractNetmsgAction
		{
			public override string Name
			{
				get { return "playerKilled"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				// Only valid on a client connection; anything else throws.
				if (connection != NetmsgConnection.Client)
					throw new Exception("Should be client");

				GeneralClientMessages.AddMessage("You were knocked out!!!", GuiColor.DarkRed);

				// Each active state runs its own client-side cleanup and then jumps to the
				// NotSpawned case, whose break leaves the switch so that the state is reset below.
				// NotSpawned and Spawned need no cleanup.
				switch (EpicClientController.Self.CurrentState)
				{
					case EpicClientController.EpicClientState.NotSpawned:
						break;
					case EpicClientController.EpicClientState.Spawned:
						break;
					case EpicClientController.EpicClientState.Harvesting:
						EpicControllers.Harvesting.StopHarvestingClient();
						goto case EpicClientController.EpicClientState.NotSpawned;
					case EpicClientController.EpicClientState.Crafting:
						EpicControllers.Crafting.StopCraftingClient();
						goto case EpicClientController.EpicClientState.NotSpawned;
					case EpicClientController.EpicClientState.SelectingPlaceForConstruction:
						Gameplay.ConstructionPlacement.End();
						goto case EpicClientController.EpicClientState.NotSpawned;
					case EpicClientController.EpicClientState.PlacingConstruction:
						EpicControllers.Constructing.StopPlacingSiteProcessClient();
						goto case EpicClientController.EpicClientState.NotSpawned;
					case EpicClientController.EpicClientState.Constructing:
						EpicControllers.Constructing.StopConstructionProcessClient();
						goto case EpicClientController.EpicClientState.NotSpawned;
					case EpicClientController.EpicClientState.GuiPanelOpened:
						// With no panel name recorded there is nothing to close, so only a message
						// is shown before the reset.
						if (Gameplay.CurrentPanelName == null)
						{
							global::BelroTo.Sdk.Internals.Game.Message("CurrentPanelName is null - how is that?", uint.MaxValue);
							goto case EpicClientController.EpicClientState.NotSpawned;
						}

						// The panel is closed and its name cleared, so no stale name remains for
						// the next panel check.
						BelroTo.Game.GuiManager.GetControl(Gameplay.CurrentPanelName).Close();
						Gameplay.CurrentPanelName = null;
						goto case EpicClientController.EpicClientState.NotSpawned;
					default:
						// An unknown state throws before the reset, which leaves CurrentState
						// unchanged.
						throw new ArgumentOutOfRangeException();
				}

				EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.NotSpawned;
			}
		}

		class SendRespawnNetworkAction : AbstractNetmsgAction
		{
			public override string Name
			{
				get { return "sendRespawn"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				// A player with a living agent cannot respawn; a null agent counts as dead and
				// continues.
				if (sender.Agent != null && sender.Agent.IsAlive)
					return;

				// The character to respawn is the active character from the server's player
				// record, not the sender's current agent.
				var epicCharacter = BelroTo.EpicMode.Server.GetEpicPlayer(sender).ActiveCharacter;

				EpicControllers.DeadAgents.RespawnAgent(epicCharacter);
			}
		}
	}
}
