/*
 * Holds one player's Epic-mode state and links it to the engine's network player. That state
 * covers identity, family characters, waypoints, faction, the active character and an online flag.
 * SynchronizePlayer runs only on a dedicated server and sends the id, name, waypoints, faction and
 * engine time to that player's client. ForEnginePlayer looks the player up in the server registry,
 * or on a client returns the local player.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic
{
    using global::BelroTo.Common;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;
    using global::BelroTo.Sdk;
    using global::BelroTo.Sdk.Internals;
    using global::BelroTo.Sdk.Internals.Network;
    using global::BelroTo.Sdk.Logging;
    using System;
    using System.Collections.Generic;

    class EpicPlayer
    {
        public GridTileIdDto SelectedHome { get; set; }

        public int Id;

        public string PlayerPassword;

        public List<EpicCharacter> Family = new List<EpicCharacter>();

        public string Name;

        public List<EpicWaypoint> Waypoints = new List<EpicWaypoint>();

        public global::BelroTo.Sdk.Internals.Network.Player EnginePlayer;

        public EpicFactionInfo Faction { get; set; }

        public EpicCharacter ActiveCharacter;

        public bool Online;

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Throws on any non-dedicated host. When the engine player is no longer valid, it sends
        /// nothing and returns silently.
        /// </summary>
        public void SynchronizePlayer()
        {
            if (Game.IsDedicatedServer == false)
            {
                throw new Exception("Method can be called only on server side");
            }

            if (EnginePlayer.Valid)
            {
                Game.Message("SynchronizePlayerData  faction " + this.Faction?.Id);
                EpicNetworkMessages.SynchronizePlayer.SendToClient(
                    this.EnginePlayer, this.Id, this.Name, true, this.Waypoints, this.Faction, (float)Engine.Time);
            }
        }

        /// <summary>
        /// On a client the argument is ignored and the local player is returned for any engine
        /// player.
        /// </summary>
        public static EpicPlayer ForEnginePlayer(global::BelroTo.Sdk.Internals.Network.Player player)
        {
            if (Network.IsClient == false)
            {
                return BelroTo.EpicMode.Server.GetEpicPlayer(player);
            }

            return EpicClientController.Self.MyPlayer;
        }
    }
}
