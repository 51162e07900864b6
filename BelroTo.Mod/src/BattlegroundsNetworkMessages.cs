/*
 * Sets up and handles the Battlegrounds network messages, each as a nested AbstractNetmsgAction
 * subclass that declares its network elements in its constructor and reacts in OnMessageReceived.
 * Constructing BattlegroundsNetworkMessages creates one instance of every action and stores it in
 * a static property, so the newest construction replaces the previous handlers. Every handler
 * except RequestUpdateNetworkAction runs on the client and throws when it gets any other
 * connection. Handlers read their element values and pass them on to chat messages,
 * RewardsManager, player or lobby data, the day-night cycle, or the two static reward events that
 * the constructor wires to client statistics.
 */
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.GameModes.Barracks;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Collections.Generic;
using System.Linq;
namespace BelroTo.Mod {
	using Battlegrounds.Logic.Battlegrounds;

	using global::BelroTo.Sdk.Internals;
	using GameModes.SequentialBattle;
	/// <summary>
	/// Holds the static action instances that the constructor assigns; the properties stay null
	/// until an instance of this class has been created.
	/// </summary>
	internal class BattlegroundsNetworkMessages {
		/// <summary>
		/// Received when receiving Xp from a method on the server (and the data is sent)
		/// </summary>
		public static AbstractNetmsgAction XpReceived { get; private set; }

		public static AbstractNetmsgAction SendTimeOfDay { get; private set; }


		public static AbstractNetmsgAction TroopsRecieved { get; private set; }

		public static AbstractNetmsgAction SetPlayerScore { get; private set; }


		public static AbstractNetmsgAction RequestUpdate { get; private set; }

		public static AbstractNetmsgAction SetSquad { get; private set; }

		/// <summary>
		/// Received when receiving CP from a method on the server (and the data is sent)
		/// </summary>
		public static AbstractNetmsgAction CpReceived { get; private set; }

		public static AbstractNetmsgAction ChestReceivedNotification { get; private set; }

		public static AbstractNetmsgAction ChestsReceivedNotification { get; private set; }

		public static AbstractNetmsgAction PlayerCountNotification { get; private set; }

		public static AbstractNetmsgAction SyncProfession { get; set; }

		/// <summary>
		/// Raised by XpReceivedNetworkAction with the amount and reason from the message; the
		/// constructor resets and re-subscribes it.
		/// </summary>
		public static event EventHandler<Tuple<int, XpRewards>> OnXpReceived;

		/// <summary>
		/// Raised by CpReceivedNetworkAction with the amount and reason from the message; the
		/// constructor resets and re-subscribes it.
		/// </summary>
		public static event EventHandler<Tuple<int, CpRewards>> OnCpReceived;

		/// <summary>
		/// Both events are cleared before subscribing, so building this class again does not add
		/// the statistics handlers a second time. When ClientStatistics is null the events get no
		/// subscribers, and XP and CP messages are then received without being tracked.
		/// </summary>
		public BattlegroundsNetworkMessages() {
			OnXpReceived = null;
			OnCpReceived = null;
			if (BelroTo.ClientStatistics != null) {
				OnXpReceived += BelroTo.ClientStatistics.TrackXPGained;

				OnCpReceived += BelroTo.ClientStatistics.TrackCPGained;
			}
			CpReceived = new CpReceivedNetworkAction();
			XpReceived = new XpReceivedNetworkAction();
			TroopsRecieved = new TroopsRecievedNetworkAction();
			SetPlayerScore = new SetPlayerScoreNetworkAction();
			RequestUpdate = new RequestUpdateNetworkAction();
			SetSquad = new SetSquadNetworkAction();
			PlayerCountNotification = new PlayerCountNotificationAction();
			ChestReceivedNotification = new ChestReceivedNotificationAction();
			ChestsReceivedNotification = new ChestsReceivedNotificationAction();
			SyncProfession = new SetLobbyPlayerDataProfession();
			SendTimeOfDay = new SendTimeOfDayNetworkAction();
		}

		/// <summary>
		/// Client handler that shows one chat line for a single chest of a given rarity, with the
		/// reason text appended.
		/// </summary>
		private class ChestReceivedNotificationAction : AbstractNetmsgAction {
			private EnumNetworkElement<Rarity> _rarity;
			private StringNetworkElement _reason;

			///<inheritdoc />
			public override string Name => "ChestReceivedNotificationAction";

			public ChestReceivedNotificationAction() {
				_rarity = new EnumNetworkElement<Rarity>(this);
				_reason = new StringNetworkElement(this);
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection) {
				if (connection != NetmsgConnection.Client) {
					throw new SystemException("Must be client");
				}

				// The rarity is cast to int to index RarityColours, so the enum value and the
				// array order must match. The colour is set back to white after the name so the
				// rest of the line is not tinted.
				var colour = TextHelper.GetColor(RewardsManager.RarityColours[(int)_rarity.Value]) + _rarity.Value.ToString() + TextHelper.GetColor(GuiColor.White);
				// Only Uncommon takes "an"; every other rarity takes "a".
				var preceedingText = _rarity.Value == Rarity.Uncommon ? "an" : "a";
				GeneralClientMessages.AddMessage($"You received {preceedingText} {colour}  chest {_reason.Value}", GuiColor.White);
			}
		}

		/// <summary>
		/// Client handler for a batch of chests: four per-rarity counts plus a reason, handed on
		/// together to RewardsManager.
		/// </summary>
		private class ChestsReceivedNotificationAction : AbstractNetmsgAction {
			private StringNetworkElement _reason;
			private IntNetworkElementBits _commonQuantity;
			private IntNetworkElementBits _uncommonQuantity;
			private IntNetworkElementBits _rareQuantity;
			private IntNetworkElementBits _royalQuantity;

			///<inheritdoc />
			public override string Name => "ChestsReceivedNotificationAction";

			public ChestsReceivedNotificationAction() {
				// All four counts use 32 bits, unlike the 16-bit fields in the other messages.
				_commonQuantity = new IntNetworkElementBits(this, 32);
				_uncommonQuantity = new IntNetworkElementBits(this, 32);
				_rareQuantity = new IntNetworkElementBits(this, 32);
				_royalQuantity = new IntNetworkElementBits(this, 32);
				_reason = new StringNetworkElement(this);
			}
			public override void OnMessageReceived(Player sender, NetmsgConnection connection) {
				if (connection != NetmsgConnection.Client) {
					throw new SystemException("Must be client");
				}

				// Only counts above zero become entries. For example, common 2, uncommon 0, rare 0
				// and royal 1 give a list of two entries, Common and Royal. When all four are zero
				// or negative, an empty list is still passed on.
				var serverData = new List<ChestCountDto>();
				if (_commonQuantity.Value > 0) {
					serverData.Add(new ChestCountDto(Rarity.Common, _commonQuantity.Value));
				}
				if (_uncommonQuantity.Value > 0) {
					serverData.Add(new ChestCountDto(Rarity.Uncommon, _uncommonQuantity.Value));
				}
				if (_rareQuantity.Value > 0) {
					serverData.Add(new ChestCountDto(Rarity.Rare, _rareQuantity.Value));
				}
				if (_royalQuantity.Value > 0) {
					serverData.Add(new ChestCountDto(Rarity.Royal, _royalQuantity.Value));
				}

				RewardsManager.ChestsRecievedNotification(serverData, _reason.Value);
			}
		}

		/// <summary>
		/// Client handler that tells the player how busy another server type is and offers to
		/// switch to it on F6 or to stay on F7.
		/// </summary>
		private class PlayerCountNotificationAction : AbstractNetmsgAction {
			private EnumNetworkElement<ServerType> _hostServerType;
			private EnumNetworkElement<ServerType> _serverType;
			private IntNetworkElementBits _numPlayers;
			private IntNetworkElementBits _dataCentreID;

			///<inheritdoc />
			public override string Name => $"PlayerCountNotificationAction";

			public PlayerCountNotificationAction() {
				_hostServerType = new EnumNetworkElement<ServerType>(this);
				_serverType = new EnumNetworkElement<ServerType>(this);
				// Player count and data centre id are each sent in 16 bits.
				_numPlayers = new IntNetworkElementBits(this, 16);
				_dataCentreID = new IntNetworkElementBits(this, 16);
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection) {
				if (connection != NetmsgConnection.Client) {
					throw new SystemException("Must be client");
				}
				// A Conquest target shows the player count. Any other target shows a generic
				// prompt that names the target server type.
				string message = "";
				if (_serverType.Value == ServerType.BattlegroundsConquest) {
					message = $"There are now {_numPlayers.Value} players playing Conquest in this region if you'd like to consider joining";
				} else {
					message = $"There are not many players on this server, why not try switching to {_serverType.Value}?";
				}

				//Need to special case this because the menu heirarchy changes for SequentialBattle because we reveal underneath us
				if (BelroTo.Game is SequentialBattle) {
					BelroTo.SequentialBattle.Client.ShowNotification(
					message,
					"Press F6 to join",
					"Press F7 to stay",
					AcceptedCallback,
					DismissedCallback,
					KeyCode.F6,
					KeyCode.F7);
					SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_notification_screen"].GetSound());
					// The return keeps the IngameMenu path below from showing a second
					// notification and playing the sound again.
					return;
				}

				((BattlegroundsMenu)BelroTo.Game.IngameMenu)?.ShowNotification(
					message,
					"Press F6 to join",
                    "Press F7 to stay",
					AcceptedCallback,
					DismissedCallback,
					KeyCode.F6, 
					KeyCode.F7);
				// The sound plays even when the null-conditional above skips the notification
				// because IngameMenu is null. A non-null menu of another type makes the cast throw
				// before this line is reached.
				SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_notification_screen"].GetSound());
			}

			/// <summary>
			/// Reads the element fields when the key is pressed. Because one action instance is
			/// reused, those are the values of the most recently received message.
			/// </summary>
			private void AcceptedCallback() {
				BelroTo.SwitchServer(
					_dataCentreID.Value, _serverType.Value, 
					() => {
						//On success callback
					},
					() => {
						// After a failed connection, barracks entry is queued on the next
						// FrameStarted rather than run inside the callback.
						Game.Message("Failed to connect to alternate server, going to barracks", uint.MaxValue);
						Game.FrameStarted += BarracksGameMode.EnterBarracks;
					}, 
					() => {
						// A cancel also clears SuppressUnload before going to the barracks, which
						// the failure path does not do.
						MapLoader.SuppressUnload = false;
						Game.Message("User cancelled, going to barracks", uint.MaxValue);
						Game.FrameStarted += BarracksGameMode.EnterBarracks;
					});
				// The acceptance is reported to the master server right after SwitchServer is
				// called, whatever the outcome of the switch.
				My.MasterServer.Post("api/Statistics/PlayerCountNotificationClientResult?targetServerType=" + _serverType.Value.ToString() + "&hostServerType=" + _hostServerType.Value+"&dataCenterID=" + _dataCentreID.Value + "&accept=true");
			}

			private void DismissedCallback() {
				// Sends the same query as the accept path, with accept=false.
				My.MasterServer.Post("api/Statistics/PlayerCountNotificationClientResult?targetServerType=" + _serverType.Value.ToString() + "&hostServerType=" + _hostServerType.Value + "&dataCenterID=" + _dataCentreID.Value + "&accept=false");
			}

		}





		/// <summary>
		/// Client handler that sets one player's score, looking the player up by data id.
		/// </summary>
		private class SetPlayerScoreNetworkAction : AbstractNetmsgAction {
			private IntNetworkElementBits _dataId;
			private IntNetworkElementBits _score;

			public override string Name => "SetPlayerScoreNetworkAction";

			public SetPlayerScoreNetworkAction() {
				_dataId = new IntNetworkElementBits(this, 16);
				_score = new IntNetworkElementBits(this, 16, -1000);
			}
			public override void OnMessageReceived(Player sender, NetmsgConnection connection) {
				if (connection != NetmsgConnection.Client) {
					throw new SystemException("Must be client");
				}

				// The direct cast throws if the matching entry is not a BattlegroundsPlayerData; a
				// missing id gives null.
				var playerData = (BattlegroundsPlayerData)BelroTo.Game.Players.FirstOrDefault(data => data.Id == _dataId.Value);

				if (playerData == null) {
					// An unknown id is only logged, and no score changes.
					Game.Message($"Player data with id: {_dataId.Value} wasnt found");
					return;
				}

				playerData.Score = _score.Value;
			}
		}

		private class SendTimeOfDayNetworkAction : AbstractNetmsgAction {
			private FloatNetworkElement _tod;

			/// <inheritdoc />
			public override string Name => "SendTimeOfDayNetworkAction";

			public SendTimeOfDayNetworkAction() {
				_tod = new FloatNetworkElement(this, -1, 1, 0.0001f);
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection) {
				if (connection != NetmsgConnection.Client) {
					throw new SystemException("Must be client");
				}
				// The received value is passed on unchanged to the day-night cycle.
				BelroTo.Game.LogicDayNightCycle.SetServerTimeOfDay(_tod.Value);
			}
		}


		/// <summary>
		/// The only server-side handler. It has no network elements, so the sender is the whole
		/// payload.
		/// </summary>
		private class RequestUpdateNetworkAction : AbstractNetmsgAction {
			public override string Name => "RequestBattlegroundsUpdate";

			public override void OnMessageReceived(Player sender, NetmsgConnection connection) {
				if (connection != NetmsgConnection.Server) {
					throw new SystemException("Must be server");
				}
				// The sender's PlayerData is cast directly, so a non-Battlegrounds PlayerData
				// throws here.
				var playerData = (BattlegroundsPlayerData)sender.Get<PlayerData>();
				var gameController = BelroTo.Game.BattlegroundsServerController;
				gameController.RequestUpdateForPlayer(playerData);
			}
		}

		private class XpReceivedNetworkAction : AbstractNetmsgAction {
			public override string Name => "XpReceived";
			IntNetworkElementBits _xp;
			EnumNetworkElement<XpRewards> _reason;
			public XpReceivedNetworkAction() {
				_xp = new IntNetworkElementBits(this, 16, -10000);
				_reason = new EnumNetworkElement<XpRewards>(this);
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection) {
				if (connection != NetmsgConnection.Client) {
					throw new SystemException("Must be client");
				}

				// The action itself is passed as the event sender. The null-conditional skips the
				// call when there are no subscribers.
				BattlegroundsNetworkMessages.OnXpReceived?.Invoke(this, Tuple.Create(_xp.Value, _reason.Value));
			}
		}
		private class TroopsRecievedNetworkAction : AbstractNetmsgAction {
			public override string Name => "TroopsRecievedNetworkAction";
			IntNetworkElementBits _troops;
			public TroopsRecievedNetworkAction() {
				_troops = new IntNetworkElementBits(this, 16, -10000);
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection) {
				if (connection != NetmsgConnection.Client) {
					throw new SystemException("Must be client");
				}
				// The troop notice always uses the fourth PrizeColours entry.
				GeneralClientMessages.AddMessage($"You received {_troops.Value} Troops for your first win of the day!", RewardsManager.PrizeColours[3]);
			}
		}

		/// <summary>
		/// Client handler for CP rewards. Unlike the XP handler, its amount field is built without
		/// an extra minimum argument.
		/// </summary>
		private class CpReceivedNetworkAction : AbstractNetmsgAction {
			public override string Name => "CpReceived";

			IntNetworkElementBits _cp;
			EnumNetworkElement<CpRewards> _reason;
			public CpReceivedNetworkAction() {
				_cp = new IntNetworkElementBits(this, 16);
				_reason = new EnumNetworkElement<CpRewards>(this);
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection) {
				if (connection != NetmsgConnection.Client) {
					throw new SystemException("Must be client");
				}
				BattlegroundsNetworkMessages.OnCpReceived?.Invoke(this, Tuple.Create(_cp.Value, _reason.Value));
			}
		}

        /// <summary>
        /// Client handler that assigns a player's squad number. It uses the same lookup and
        /// unknown-id handling as SetPlayerScoreNetworkAction.
        /// </summary>
        private class SetSquadNetworkAction : AbstractNetmsgAction {
            private IntNetworkElementBits _dataId;
            private IntNetworkElementBits _squad;

            public override string Name => "SetSquad";

            public SetSquadNetworkAction() {
                _dataId = new IntNetworkElementBits(this, 16);
                _squad = new IntNetworkElementBits(this, 16);
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection) {
                if (connection != NetmsgConnection.Client) {
                    throw new Exception("Client-only method");
                }

                // Every receipt is logged before the lookup, including those for unknown ids.
                Game.Message("Received set squad message");

                // The direct cast throws when the matching entry is not a BattlegroundsPlayerData.
                var playerData = (BattlegroundsPlayerData)BelroTo.Game.Players.FirstOrDefault(data => data.Id == _dataId.Value);

                if (playerData == null) {
                    Game.Message($"Player data with id: {_dataId.Value} wasnt found");
                    return;
                }

                playerData.Squad = _squad.Value;
            }
        }

		/// <summary>
		/// Client handler that updates a lobby player's profession from the server.
		/// </summary>
		private class SetLobbyPlayerDataProfession : AbstractNetmsgAction {
			IntNetworkElementBits _playerId;
			EnumNetworkElement<Profession> _profession;

			public SetLobbyPlayerDataProfession() {
				// The lobby player id is sent in 12 bits, while the in-game player ids in this
				// class use 16.
				_playerId = new IntNetworkElementBits(this, 12);
				_profession = new EnumNetworkElement<Profession>(this);
			}

			public override string Name => "SetLobbyPlayerDataProfession";

			public override void OnMessageReceived(Player sender, NetmsgConnection connection) {
				if (connection != NetmsgConnection.Client) {
					throw new Exception("Client-only method");
				}
				// The null-conditional below ignores the message when no lobby player matches the
				// id or when the match is not a LobbyPlayerData.
				var player = BelroTo.Lobby.Players.FirstOrDefault(data => data.Id == _playerId.Value) as LobbyPlayerData;
				player?.SetProfession(_profession.Value);
			}
		}
	}
}
