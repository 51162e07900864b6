namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic
{
    using BelroTo.Common;
    using BelroTo.Game;
    using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
    using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
    using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;
    using BelroTo.Sdk;
    using BelroTo.Sdk.Internals;
    using BelroTo.Sdk.Internals.Network;
    using BelroTo.Sdk.Internals.ScriptExecutor;
    using BelroTo.Sdk.Logging;
    using BelroTo.Sdk.MapWeather;
    using BelroTo.Sdk.NetworkController;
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

        public BelroTo.Sdk.Internals.Network.Player EnginePlayer;

        public EpicFactionInfo Faction { get; set; }

        public EpicCharacter ActiveCharacter;

        public bool Online;

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Only works on the dedicated server, and otherwise throws. The send is skipped if the
        /// engine player is no longer valid.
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
        /// On the server this looks up the EpicPlayer mapped to the engine player. On a client the
        /// argument is ignored and the local player is always returned.
        /// </summary>
        public static EpicPlayer ForEnginePlayer(BelroTo.Sdk.Internals.Network.Player player)
        {
            if (Network.IsClient == false)
            {
                return EpicMode.Server.GetEpicPlayer(player);
            }

            return EpicClientController.Self.MyPlayer;
        }
    }
}
