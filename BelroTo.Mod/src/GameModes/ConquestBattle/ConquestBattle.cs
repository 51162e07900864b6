using System;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Mod.GameModes.ConquestBattle;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    /// <summary>
    /// Game mode in which two teams fight over reinforcement and victory points, spending the
    /// troops of their units on each spawn. Built like SequentialBattle: a dedicated server runs
    /// ConquestBattleServer, a connected client runs ConquestBattleClient. Team ids match the
    /// indexes of Teams (1 and 2 fight, 0 is unassigned).
    /// </summary>
    internal class ConquestBattle : Gamemode
    {
        public ConquestBattleClient Client;
        public ConquestBattleServer Server;
        public ConquestBattleState State;
        private ConquestBattleNetworkMessages _networkMessages;

        public ConquestBattle()
        {
            Name = "Conquestbattle";
        }

        /// <summary>
        /// The two fighting teams, team 1 first.
        /// </summary>
        public ConquestBattleTeam[] ConquestTeams
        {
            get { return new[] {GetTeam(1), GetTeam(2)}; }
        }

        public override void Battle_Started()
        {
            base.Battle_Started();
            // The state exists before the client or server, both of which write to it when built.
            State = new ConquestBattleState();
            _networkMessages = new ConquestBattleNetworkMessages();
            PlayersEventsManager = new PlayersEventsManager(player => player.GetOrCreate<ConquestBattlePlayerData>());
            LogicWeaponData = new WeaponData();
            LogicItems = new Items();
            LogicPropAnimation = new PropAnimation();
            LogicCombat = new Combat();
            LogicCarryAgents = new CarryAgents();
            IngameChatModular = new IngameChatModular();
            CapturablePointsManager = new CapturablePointsManager();
            SoundSystem = new SoundSystem();

            if (Game.IsDedicatedServer)
            {
                PlayerSpawnQueue = new PlayerSpawnQueue();
                Server = new ConquestBattleServer();
            }
            else if (Network.IsClient)
            {
                Client = new ConquestBattleClient();
                Client.CreateGui();
                KillMessagesManager = new KillMessagesManager();
                GeneralClientMessages = new GeneralClientMessages();
                LogicShowPlayerName = Helper.CreateBattlegroundsShowPlayerName();
            }
            else
            {
                throw new Exception("Conquest battle can be hosted with dedicated server only");
            }
        }

        /// <summary>
        /// Throws if index is outside the Teams array.
        /// </summary>
        public ConquestBattleTeam GetTeam(int index)
        {
            return Teams[index] as ConquestBattleTeam;
        }
    }

    internal enum ConquestBattleStatus
    {
        NotStarted,
        Started,
        Finished
    }

    /// <summary>
    /// Where the battle stands: its status, when it starts and ends (engine seconds) and where the
    /// free camera starts. The server sets it and tells the clients through
    /// ConquestBattleNetworkBattleEvents.
    /// </summary>
    internal class ConquestBattleState
    {
        public ConquestBattleStatus BattleStatus { get; set; }
        public long BattleStarts { get; set; }
        public long BattleEnds { get; set; }
        public ConquestBattleTeam WinnerTeam { get; set; }
        public Transform FreeCameraSpawn { get; set; }

        public ConquestBattleTeam[] ConquestTeams => BelroTo.ConquestBattle.ConquestTeams;
    }
}
