/*
 * Sets up the Epic game mode when a battle starts and tears it down when the battle ends, building
 * either the server-side or the client-side controllers. The constructor fixes IsServer from the
 * network role and stores the instance in the static Main. Battle_Started builds the teams and the
 * shared logic objects, and registers Exit for battle end. On a host that is not dedicated and has
 * client gameplay, it also registers CheckInput to run each frame. CheckInput waits until the
 * local player has an agent, then creates the cameras, activates client gameplay and removes
 * itself. Exit closes whichever controllers exist.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic
{
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Server;
    using global::BelroTo.Sdk.Internals;
    using global::BelroTo.Sdk.Internals.Network;
    using global::BelroTo.Sdk.Logging;
    using System;
    using System.Linq;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;

    internal class Epic : Gamemode
    {
        private static EpicLogger Logger = new EpicLogger(typeof(Epic));

        public const int RadiusToSpawn = 700;

        /// <summary>
        /// Static, so it is set from the network player only on the first battle start and then
        /// kept for later battles.
        /// </summary>
        public static string PlayerName = null;

        /// <summary>
        /// Set to true when PlayerName contains the debug marker; nothing in this class sets it
        /// back to false.
        /// </summary>
        public static bool Debug = false;

        public EpicClientGameplay EpicClientGameplay;

        public Epic()
        {
            this.Name = "Epic";
            // Each construction replaces Main, so static accessors reach the most recently created
            // instance.
            Main = this;

            // Decided once here from the network role; Battle_Started and every later check read
            // this stored value.
            this.IsServer = !Network.IsClient;

            Engine.Log(LogType.Message, "load epic: " + this.IsServer);
            Profile.Message("load epic: " + this.IsServer);

            this.RecreateOnRestart = false;
        }

        public CustomCamera EpicCustomCamera;

        public EpicServer Server;

        public EpicNetworkMessages EpicNetworkMessages;

        public Debug.PropSyncDebugger PropSyncDebugger;

        public static Epic Main;

        public Server.EpicServerController ServerController;

        public EpicClientController ClientController;

        internal bool IsServer;

        public override void Battle_Started()
        {
            if (PlayerName == null)
            {
                PlayerName = Network.MyPlayer.Name;
            }


            if (PlayerName.Contains("devtester"))
            {
                Debug = true;
            }

            // Reset here and recreated only on the client branch below, so on a server it stays
            // null and no per-frame input check is registered.
            this.EpicClientGameplay = null;

            Engine.Log(LogType.Message, PlayerName);

            Engine.Log(LogType.Message, Network.MyPlayer.Name);

            this.EpicNetworkMessages = new EpicNetworkMessages();

            // A true second argument adds the handler; CheckInput and Exit make the same kind of
            // call with false to remove theirs.
            BattleEvent.BattleEnded(this.Exit, true);

            base.Battle_Started();

            this.Teams = new Team[]
            {
                new Team(0, "unassigned", false),
                new Team(1, "Team 1", true),
                new Team(2, "Team 2", true)
            };

            this.LogicWeaponData = new WeaponData();
            this.LogicItems = new Items();
            this.LogicPropAnimation = new PropAnimation();

            this.LogicCombat = new Combat();
            this.DebugMessagesManager = new DebugMessage((float)1.0, (float)1.0, 40, 15, (float)2.3, (float)90.0, (float)1.30);

            // Exactly one side's controller is built, so later code null-checks ServerController
            // and ClientController before use.
            if (!this.IsServer)
            {
                this.ClientController = new EpicClientController();
                this.ClientController.InitialLoad();

                // Client exceptions are shown as dark red debug messages; the handler leaves
                // handled unchanged.
                Engine.UnhandledException += this.Engine_UnhandledException;

                this.GeneralClientMessages = new GeneralClientMessages();
            }
            else
            {
                this.Server = new EpicServer();
                this.ServerController = new EpicServerController(false);
                this.ServerController.InitialLoad(false);
            }

            // EpicClientGameplay needs this instance, so it is created after the controllers are
            // set up.
            if (!IsServer)
                this.EpicClientGameplay = new EpicClientGameplay(this);

            // This keys on dedicated-server status rather than IsServer, so player control, client
            // entity and healthbar exist on any non-dedicated host.
            if (!Game.IsDedicatedServer)
            {
                this.LogicPlayerControl = new PlayerControl();

                this.ClientEntity = new ClientEntity();

                this.LogicHealthbar = new Healthbar();
                if (this.EpicClientGameplay != null)
                    BattleEvent.BattleFrameStarted(this.CheckInput, true);
            }

            this.PropSyncDebugger = new Debug.PropSyncDebugger();

            Logger.Info("Epic mode started!!!");

            Game.Message("finished loading epic as server: " + this.IsServer);
        }

        private void Engine_UnhandledException(Exception e, ref bool handled)
        {
            DebugMessage.Add(e.ToString(), GuiColor.DarkRed);
        }

        /// <summary>
        /// Acts only on a dedicated server and only for deaths; the dead agent must be a key in
        /// Server.ActiveAgentsDictionary, or the indexer throws.
        /// </summary>
        public override void AgentHit(Agent agent, Agent source, int damage, bool death)
        {
            if (Game.IsDedicatedServer == false)
            {
                return;
            }

            if (death)
            {
                EpicControllers.DeadAgents.OnAgentKilled(this.Server.ActiveAgentsDictionary[agent]);
            }
        }

        /// <summary>
        /// Runs each frame until activation; it activates on the frame an agent first exists and
        /// unsubscribes on the next call, once Activated reads true.
        /// </summary>
        private void CheckInput(float time)
        {
            if (!EpicClientGameplay.Activated)
            {
                if (Network.MyPlayer.Agent != null)
                {
                    Profile.Message("start epic!");
                    this.LogicCamera = new Camera(false);
                    this.EpicCustomCamera = new EpicClientInhouseCamera();
                    EpicClientGameplay.Activate();
                }
            }
            else
            {
                BattleEvent.BattleFrameStarted(this.CheckInput, false);
            }
        }

        /// <summary>
        /// Also runs from the battle-ended event registered in Battle_Started, and guards each part
        /// because only one side's controllers exist.
        /// </summary>
        internal void Exit()
        {
            if (this.EpicClientGameplay != null)
            {
                this.EpicClientGameplay.Exit();
            }

            if (this.ServerController != null)
            {
                this.ServerController.Close();
            }

            if (this.ClientController != null)
            {
                this.ClientController.Close();
            }

            // Removes CheckInput again in case the battle ended before client gameplay was
            // activated.
            BattleEvent.BattleFrameStarted(this.CheckInput, false);

            BattleEvent.CleanBattleEnd();

            Profile.Message("leaving", 4278255360);
        }
    }
}
