/*
 * Keeps server-side account and character state for the Epic game mode and moves players through
 * register, login, character activation and logout. Account checks and saves go to the master
 * server asynchronously, and the callbacks update local dictionaries keyed by player id, engine
 * player and engine agent. Logging in fills ActivePlayersDictionary and then activates a
 * character. That either takes the player's only character or waits for a choice from the family
 * list sent to the client. Activation and deactivation keep ActiveAgents, ActiveAgentsDictionary,
 * the agent grid tiles and the player's ActiveCharacter in step. A disconnect saves the agent's
 * position and undoes all of this.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Debug;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using static BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction.EpicNetworkFamily;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Server;
using BelroTo.Mod.Utils;
using static BelroTo.Mod.Utils.MasterServer;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Sdk.Logging;
using Game = BelroTo.Sdk.Internals.Game;
using LogType = BelroTo.Sdk.Internals.LogType;
using CharacterState = BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.CharacterState;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic
{
	internal class EpicServer
	{
		private static EpicLogger Logger = new EpicLogger(typeof(EpicServer));

		public Dictionary<string, EpicBlueprint> Blueprints;
		/// <summary>
		/// Cache of known accounts keyed by account id; LoginPlayer reuses an entry here instead of
		/// mapping a fresh one.
		/// </summary>
		public Dictionary<int, EpicPlayer> Players;
		/// <summary>
		/// Maps a connected engine player to the logged-in account; an entry exists only between
		/// ActivatePlayer and DeactivatePlayer.
		/// </summary>
		public Dictionary<Player, EpicPlayer> ActivePlayersDictionary = new Dictionary<Player, EpicPlayer>();
		/// <summary>
		/// Maps engine agents to characters under player control; ActiveAgents holds the same
		/// characters as a list.
		/// </summary>
		public Dictionary<Agent, EpicCharacter> ActiveAgentsDictionary = new Dictionary<Agent, EpicCharacter>();
		public List<EpicCharacter> ActiveAgents = new List<EpicCharacter>();

		private readonly EpicConstruction _epicConstruction;

		public EpicServer()
		{
			_epicConstruction = new EpicConstruction();
			// Hooks run for the server's lifetime: Update on every battle frame and LogoutPlayer
			// whenever a network player disconnects.
			BattleEvent.BattleFrameStarted(Update, true);
			BattleEvent.NetworkPlayerDisconnected(LogoutPlayer, true);
		}

		public void RegisterEpicPlayer(Player player, string playerName, string playerKey)
		{
			Logger.Debug($"Attempt to register player, Name: {playerName}");

			DebugMessage.Add($"Attempt to register player, Name: {playerName}");
			// First rejects names already in the local cache, which avoids a master server round
			// trip.
			if (Players.FirstOrDefault(x => x.Value.Name == playerName).Value != null)
			{
				Logger.Warning("Can't register player " + playerName + ", player with this name already exists");
				Helper.SendTextMessage(player, playerName + " is already registered! Either log in, or create a new player!");
				return;
			}

			My.Gamemode.MasterServer.Get($"api/players/GetPlayerByLogin?login={Uri.EscapeDataString(playerName ?? "")}", task =>
			{
				// A BadRequest from the lookup means no account has this login; every other
				// status, including server errors, is treated as the name being taken.
				if (task.Response.StatusCode == System.Net.HttpStatusCode.BadRequest)
				{
					//player with specified login is not exist 
					//so we are able to register new one
					RegisterEpicPlayerInternal(player, playerName, playerKey);
				}
				else
				{
					Logger.Warning("Can't register player " + playerName + ", player with this name already exists");
					Helper.SendTextMessage(player, playerName + " is already registered! Either log in, or create a new player!");
					return;
				}
			});
		}

		private void RegisterEpicPlayerInternal(Player player, string login, string password)
		{
			var epicPlayer = new EpicPlayer();

			epicPlayer.PlayerPassword = password;
			epicPlayer.Name = login;

			// The success message is sent before the save request, so it appears even if the save
			// later fails.
			Helper.SendTextMessage(player, $"Player {login} registered!");

			var registerDto = new EpicPlayer()
			{
				Name = login,
				PlayerPassword = password
			};
			
			My.Gamemode.MasterServer.Post(
				$"Api/Players/SaveNewPlayer", JsonConvert.SerializeObject(registerDto),
				task =>
				{
					if (task.Response.IsSuccessStatusCode)
					{
						// The response body is the new account id as a string, and login proceeds
						// only after it is assigned. The new character is registered with position
						// seed 0.
						epicPlayer.Id = int.Parse((string)task.Data);
						LoginInternal(player, epicPlayer);
						RegisterEpicCharacter(epicPlayer, login, 0);

						Logger.Info("Registered new player with login: " + login);
					}
				}, 
				typeof(string));
		}


		public void LoginPlayer(Player player, string playerName, string playerPassword)
		{
			Game.Message("Login");
			// Refuses a second login to an account that is already bound to an engine player.
			if (ActivePlayersDictionary.FirstOrDefault(x => x.Value.Name == playerName).Value != null)
			{
				Helper.SendTextMessage(player, "Player is already active!!!");
				return;
			}

			My.Gamemode.MasterServer.Post(
				"api/players/GetPlayerByLogin", JsonConvert.SerializeObject(new EpicPlayer { Name = playerName, PlayerPassword = playerPassword }),
				task =>
				{
					if (task.Response.StatusCode == System.Net.HttpStatusCode.OK)
					{
						var playerDto = (PlayerDto)task.Data;
						EpicPlayer epicPlayer;
						if (Players.TryGetValue(playerDto.Id, out epicPlayer))
						{
							Game.Message("Using player from cache");
						}
						else
						{
							Game.Message("New player for this server");
							epicPlayer = PlayerMapper.Map((PlayerDto)task.Data, true);
							Players.Add(epicPlayer.Id, epicPlayer);
						}

						LoginInternal(player, epicPlayer);

						// With exactly one character the player is put into it at once; otherwise
						// the family list goes to the client so it can pick one.
						if (epicPlayer.Family.Count == 1)
						{
							Helper.SendTextMessage(player, "ActivateCharacter");
							ActivateCharacter(epicPlayer, epicPlayer.Family[0]);
						}
						else
						{
							SyncFamily.SendToClient(player, epicPlayer.Family);
						}

						PropSyncDebugger.Instance.SyncAllPropsToClient(player);
					}
					else if (task.Response.StatusCode == System.Net.HttpStatusCode.ExpectationFailed)
					{
						Helper.SendTextMessage(player, "Please use the proper password for this player");
					}
					else
					{
						Helper.SendTextMessage(player, "This player does not exist! Please register a player! console: register NAME PASSWORD");
					}
				}, typeof(PlayerDto));
		}
		private void LoginInternal(Player player, EpicPlayer epicPlayer)
		{
			Logger.Info("Successful player login: " + epicPlayer.Name);
			ActivatePlayer(epicPlayer, player);
			Helper.SendTextMessage(player, "You are logged into " + epicPlayer.Name);
			epicPlayer.SynchronizePlayer();
		}
		private void ActivatePlayer(EpicPlayer epicPlayer, Player player)
		{
			Game.Message("&&&&&&ActivatePlayer " + player);
			epicPlayer.EnginePlayer = player;
			epicPlayer.Online = true;
			ActivePlayersDictionary.Add(player, epicPlayer);
		}
		private void DeactivatePlayer(EpicPlayer player)
		{
			ActivePlayersDictionary.Remove(player.EnginePlayer);
			// Passing null deactivates the current character without activating another.
			ActivateCharacter(player, null);
			// The account stays cached while any character is outside the Inactive and InProp
			// states.
			if (player.Family.All(character => character.CharacterState == CharacterState.Inactive || character.CharacterState == CharacterState.InProp))
			{
				Players.Remove(player.Id);
			}

			player.EnginePlayer = null;
			player.Online = false;
		}

		private void LogoutPlayer(Player player)
		{
			var engineAgent = player.Agent;
			// A player with a live agent has its character reported as killed to the controllers
			// and its position saved before the account is deactivated.
			if (engineAgent != null)
			{
				Game.Message("Storing position to db");
				var epicAgent = GetEpicAgent(engineAgent);
				EpicControllers.OnAgentKilled(epicAgent);
				epicAgent.SavePositionToDb(false);
			}

			if (ActivePlayersDictionary.ContainsKey(player))
			{
				Engine.Log(LogType.Debug, "Deactivating " + ActivePlayersDictionary[player].Name);
				Helper.SendTextMessage(player, "You are logged out of " + ActivePlayersDictionary[player].Name);
				DeactivatePlayer(ActivePlayersDictionary[player]);
			}
		}

		public EpicConstruction EpicConstruction
		{
			get { return _epicConstruction; }
		}

		public void Update(float time)
		{
		}

		public EpicPlayer GetEpicPlayer(Player player)
		{
			// Returns null for a player who is not logged in.
			if (ActivePlayersDictionary.ContainsKey(player))
			{
				return ActivePlayersDictionary[player];
			}
			return null;
		}
		public void TeleportPlayer(Player player, float x, float y)
		{
			// Coordinates beyond 7500 in either axis are ignored; for example x = 7500 moves the
			// agent, while x = 7500.5 does nothing.
			if (Math.Abs(x) > 7500 || Math.Abs(y) > 7500)
			{
				return;
			}

			var engineAgent = player.Agent;
			if (engineAgent != null)
			{
				if (engineAgent.IsAlive)
				{
					// Keeps the current height and rotation, then snaps the new position onto the
					// ground.
					var newPos = engineAgent.Position.ReplaceTranslation(new Vector3(x, y, engineAgent.Position.Translation.Z));
					newPos = TransformHelper.GetAlignedToGround(newPos, true);
					engineAgent.Position = newPos;
				}
			}
		}
		private EpicCharacter GetEpicAgent(Agent agent)
		{
			// The agent must have been registered by ActivateEpicCharacterInternal; the dictionary
			// indexer throws for an unknown agent.
			return ActiveAgentsDictionary[agent];
		}
		internal void RegisterEpicCharacter(EpicPlayer player, string charName, int positionSeed)
		{
			DebugMessage.Add("RegisterEpicCharacter!!!");
		}


		public void ActivateCharacter(EpicPlayer epicPlayer, EpicCharacter epicCharacter)
		{
			// Activating the already active character, or passing null when none is active, does
			// nothing.
			if (epicCharacter == epicPlayer.ActiveCharacter) return;
			
			if (epicPlayer.ActiveCharacter != null)
			{
				Game.Message("Deactivating character");
				DeactivateEpicCharacter(epicPlayer.ActiveCharacter);
			}

			if (epicCharacter != null)
			{
				ActivateEpicCharacterInternal(epicPlayer, epicCharacter);
			}
		}
		public void DeactivateEpicCharacter(EpicCharacter epicCharacter)
		{
			var epicPlayer = epicCharacter.Player;
			// Only the player's current character may be deactivated.
			if (epicPlayer.ActiveCharacter != epicCharacter)
			{
				throw new Exception("Character is not active");
			}
			if (epicCharacter.EngineAgent != null)
			{
				//the epic character that "killed" old one is already activated and given his own EngineAgent
				ActiveAgentsDictionary.Remove(epicCharacter.EngineAgent);
			}
			ActiveAgents.Remove(epicCharacter);
			epicCharacter.UpdatePosition();

			// TileId -1 means the character is not on any agent grid tile.
			if (epicCharacter.TileId != -1)
			{
				GridHelper.ActiveAgentGrid.Tiles[epicCharacter.TileId].Characters.Remove(epicCharacter);
			}
			epicPlayer.ActiveCharacter = null;
			epicCharacter.SwitchToAiControl();
		}

		public void ActivateEpicCharacterInternal(EpicPlayer epicPlayer, EpicCharacter epicCharacter)
		{
			if (epicCharacter.IsActive())
			{
				throw new Exception("character is already active");
			}

			// An Inactive character is moved to Idle on the master server; no response is awaited.
			if (epicCharacter.CharacterState == CharacterState.Inactive)
			{
				My.Gamemode.MasterServer.Post($"api/Characters/SetState?char={epicCharacter.Id}&state={(int)CharacterState.Idle}", "");
			}

			// EngineAgent is used as the dictionary key only after switching to player control.
			epicCharacter.SwitchToPlayerControl();
			ActiveAgents.Add(epicCharacter);
			ActiveAgentsDictionary.Add(epicCharacter.EngineAgent, epicCharacter);
			var newTile = GridHelper.ActiveAgentGrid.GetTile(epicCharacter.PositionOrigin, false);
			newTile.Characters.Add(epicCharacter);
			epicCharacter.TileId = newTile.TileId;
			// -1 as the previous tile tells both grids that the player is entering the grid rather
			// than moving between tiles.
			BotGrid.Grid.OnPlayerTileSwitching(epicPlayer.EnginePlayer, -1, newTile.TileId);
			OwnershipGrid.Grid.OnPlayerTileSwitching(epicPlayer.EnginePlayer, -1, newTile.TileId);
		}

		public void ClientConnected(ulong steamId, long charId)
		{
			Game.Message($"received player with steamId {steamId} and char id {charId}");
			// Queries the account for this Steam id; the returned data is read and then discarded.
			My.Gamemode.MasterServer.Get($"/api/Players/GetPlayerBySteamId?steamId={steamId}", typeof(PlayerDto), task =>
			{
				_ = task.Data;
			});
		}
	}
}
