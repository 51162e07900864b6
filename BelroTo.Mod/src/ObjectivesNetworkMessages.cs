/*
 * Five server-to-client network actions, each a private class whose elements hold its payload.
 * Three hide, show or update an objective popup by objective id and counters, and two focus or
 * defocus a scene prop by id. Constructing the outer class creates one instance of each and
 * publishes it through a static property that senders call SendToClient on. The archery challenge
 * uses them in order: show and focus at the start, update after each shot before the last, and
 * hide and defocus at the end. On receipt, every handler forwards the decoded values to the lobby
 * client controller.
 */
using System;
using BelroTo.Common;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Player = BelroTo.Sdk.Internals.Network.Player;
using static BelroTo.Mod.BelroTo;

namespace BelroTo.Mod
{
	/// <summary>
	/// Server-to-client messages for objective popups and target highlighting.
	/// </summary>
	public class ObjectivesNetworkMessages
	{
		/// <summary>
		/// Setters are private, so only the constructor below assigns these five actions.
		/// </summary>
		public static AbstractNetmsgAction HideObjective { get; private set; }
		public static AbstractNetmsgAction ShowObjective { get; private set; }
		public static AbstractNetmsgAction UpdateObjective { get; private set; }
		public static AbstractNetmsgAction FocusObject { get; private set; }
		public static AbstractNetmsgAction DefocusObject { get; private set; }

		/// <summary>
		/// The static properties stay null until an instance is constructed; sending before that
		/// throws.
		/// </summary>
		public ObjectivesNetworkMessages()
		{
			// Every construction builds fresh action objects and overwrites all five properties.
			HideObjective = new HideObjectiveNetworkAction();
			ShowObjective = new ShowObjectiveNetworkAction();
			UpdateObjective = new UpdateObjectiveCounterNetworkAction();
			FocusObject = new SetFocussedObjectNetworkAction();
			DefocusObject = new DefocusObjectNetworkAction();
		}

		private class HideObjectiveNetworkAction : AbstractNetmsgAction
		{
			private readonly EnumNetworkElement<LobbyObjective> _objective;

			public HideObjectiveNetworkAction()
			{
				// Hiding carries only the objective id, with no counters.
				_objective = new EnumNetworkElement<LobbyObjective>(this);
			}
			
			public override string Name { get { return "HideObjectiveNetworkAction"; } }
			
			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				// Each handler rejects anything not sent to a client, so clients cannot drive
				// these actions on the server.
				if (connection != NetmsgConnection.ToClient)
				{
					throw new Exception("Client-only method");
				}
				
				// Lobby resolves through the static import of BelroTo.
				Lobby.LobbyClientController.HideObjectivePopup(_objective.Value);
			}
		}
		
		private class ShowObjectiveNetworkAction : AbstractNetmsgAction
		{
			private readonly EnumNetworkElement<LobbyObjective> _objective;
			private readonly IntNetworkElementBits _counterMax;
			private readonly IntNetworkElementBits _defaultCounter;

			public ShowObjectiveNetworkAction()
			{
				_objective = new EnumNetworkElement<LobbyObjective>(this);
				// Counters are sent in 12 bits, so values outside that range cannot be sent
				// intact.
				_counterMax = new IntNetworkElementBits(this, 12);
				_defaultCounter = new IntNetworkElementBits(this, 12);
			}
			
			public override string Name { get { return "ShowObjectiveNetworkAction"; } }
			
			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if (connection != NetmsgConnection.ToClient)
				{
					throw new Exception("Client-only method");
				}

				// The popup opens with a maximum and a starting counter; the archery challenge
				// sends a maximum of 10 and a start of 0.
				Lobby.LobbyClientController.ShowObjectivePopup(_objective.Value, _counterMax.Value, _defaultCounter.Value);
			}
		}
		
		private class UpdateObjectiveCounterNetworkAction : AbstractNetmsgAction
		{
			private readonly EnumNetworkElement<LobbyObjective> _objective;
			private readonly IntNetworkElementBits _counterMax;
			private readonly IntNetworkElementBits _updatedCounter;

			public UpdateObjectiveCounterNetworkAction()
			{
				_objective = new EnumNetworkElement<LobbyObjective>(this);
				_counterMax = new IntNetworkElementBits(this, 12);
				_updatedCounter = new IntNetworkElementBits(this, 12);
			}
			
			public override string Name { get { return "UpdateObjectiveCounterNetworkAction"; } }
			
			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if (connection != NetmsgConnection.ToClient)
				{
					throw new Exception("Client-only method");
				}

				// The maximum travels again with every update, so the client receives both values
				// each time; after a shot that leaves 3 hits in the archery challenge, it gets 10
				// and 3.
				Lobby.LobbyClientController.UpdateObjectiveCounter(_objective.Value, _counterMax.Value, _updatedCounter.Value);
			}
		}
		
		private class SetFocussedObjectNetworkAction : AbstractNetmsgAction
		{
			/// <summary>
			/// Focus and defocus messages carry nothing but the prop id.
			/// </summary>
			private readonly IntNetworkElementBits _propId;

			public SetFocussedObjectNetworkAction()
			{
				// Prop ids also use 12 bits; a prop id beyond that range would focus the wrong
				// object.
				_propId = new IntNetworkElementBits(this, 12);
			}
			
			public override string Name { get { return "SetFocussedObjectNetworkAction"; } }
			
			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if (connection != NetmsgConnection.ToClient)
				{
					throw new Exception("Client-only method");
				}

				// The id is resolved against the client's own world, so server and client prop ids
				// must agree.
				Lobby.LobbyClientController.FocusObject(World.GetPropById(_propId.Value).Entity);
			}
		}
		
		private class DefocusObjectNetworkAction : AbstractNetmsgAction
		{
			private readonly IntNetworkElementBits _propId;

			public DefocusObjectNetworkAction()
			{
				// This uses the same 12-bit width as the focus message, so an id focused earlier
				// can be defocused with the same value.
				_propId = new IntNetworkElementBits(this, 12);
			}
			
			public override string Name { get { return "DefocusObjectNetworkAction"; } }
			
			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if (connection != NetmsgConnection.ToClient)
				{
					throw new Exception("Client-only method");
				}

				// The archery challenge sends its current target's id here when it ends, clearing
				// the highlight set by the focus message.
				Lobby.LobbyClientController.DefocusObject(World.GetPropById(_propId.Value).Entity);
			}
		}
	}
}
