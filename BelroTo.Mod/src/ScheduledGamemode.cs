/*
 * Adds a bloodbath phase to scheduled battles. The server starts it by sending InitBloodbath with
 * the session end hour and minute; on receipt, the server side runs EnableBloodbathServer and
 * clients run EnableBloodbathClient. Once enabled, the server kills every living team player, then
 * each frame queues dead players of active teams and respawns them at their team's spawn area
 * after a two-second cooldown. Clients show a waiting label, and enemy kills on the server earn 10
 * XP. Players who initialize later receive the same message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod;
using BelroTo.Mod.Battlegrounds.Logic.Commands; using BelroTo.Mod.Battlegrounds.Logic;using BelroTo;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Gui1 = BelroTo.Mod.Gui1;

namespace BelroTo.Mod
{
    class ScheduledGamemode : Gamemode
    {
        public bool BloodbathEnabled = false;
        public bool Autosigned = false;

        Random _random = new Random();

        /// <summary>
        /// Maps each dead player to the world time at which they may respawn. An entry is removed
        /// once its player is respawned.
        /// </summary>
        public Dictionary<BattlegroundsPlayerData, double> Respawns = new Dictionary<BattlegroundsPlayerData, double>();

        /// <summary>
        /// Must be set before EnableBloodbathServer runs, since it builds Team1Spawns and
        /// Team2Spawns from these positions and RespawnPlayer faces spawns toward their midpoint.
        /// </summary>
        public Vector3 Team1SpawnPosition;
        public Vector3 Team2SpawnPosition;
        public Transform GroundingTransform;

        public SpawnpointPositions Team1Spawns;
        public SpawnpointPositions Team2Spawns;

        /// <summary>
        /// Seconds between death and respawn during the bloodbath.
        /// </summary>
        const float RESPAWN_COOLDOWN = 2;

        public override void Battle_Started()
        {
            base.Battle_Started();
            // Creating the message holder sets the static InitBloodbath that starts the bloodbath.
            _bbNetmsg = new BloodbathNetworkMessages();

            if (Network.IsClient)
            {
                BattleEvent.BattleFrameStarted(UpdateClient, true);
                FirstPersonStanceHUD = new FirstPersonStanceHUD();
            }
            if (Sdk.Internals.Game.IsDedicatedServer)
            {
                BattleEvent.BattleFrameStarted(UpdateServer, true);
            }
        }

        /// <summary>
        /// Shows the label only while the local player's agent is alive. Autosigned players see the
        /// waiting text instead of the ending message.
        /// </summary>
        void UpdateClient(float time)
        {
            if (BloodbathEnabled)
            {
                _waitingLabel.Visible = Network.MyPlayer.Agent != null && Network.MyPlayer.Agent.IsAlive;
                if (Autosigned)
                    _waitingLabel.Text = "Waiting for next battle, Bloodbath in progress...";
            }
        }

        void UpdateServer(float time)
        {
            if (BloodbathEnabled)
            {
                // Dead players of an active team who are not yet queued get a respawn time. For
                // example, a death seen at world time 100 is respawned on the first frame after
                // 102.
                var players = Network.Players.Where(player => player != Network.ServerPlayer).ToList();
                for (int i = 0; i < players.Count(); i++)
                {
                    var pdata = players[i].Get<BattlegroundsPlayerData>();
                    if (pdata != null && pdata.Team != null && pdata.Team.Active)
                    {
                        if (!pdata.IsAlive() && !Respawns.ContainsKey(pdata))
                        {
                            Respawns.Add(pdata, World.Time + RESPAWN_COOLDOWN);
                        }
                    }
                }

                // Respawned entries are collected and removed after the index loop, so removal
                // does not shift the entries still being read.
                List<BattlegroundsPlayerData> removables = new List<BattlegroundsPlayerData>();
                for (int i = 0; i < Respawns.Count(); i++)
                {
                    KeyValuePair<BattlegroundsPlayerData, double> pdataTuple = Respawns.ElementAt(i);
                    if (World.Time > pdataTuple.Value)
                    {
                        RespawnPlayer(pdataTuple.Key);
                        removables.Add(pdataTuple.Key);
                    }
                }

                for (int i = 0; i < removables.Count; i++)
                {
                    Respawns.Remove(removables[i]);
                }
            }
        }

        /// <summary>
        /// Team 1 and team 2 spawn from their SpawnpointPositions, and any other team id spawns at
        /// the origin. The grounding transform's translation is replaced, and it is turned toward
        /// the midpoint of the two team spawn positions at the spawn's own height, so players face
        /// the center horizontally.
        /// </summary>
        void RespawnPlayer(BattlegroundsPlayerData player)
        {

            Transform spawnTransform = GroundingTransform;
            Vector3 spawnpos = Vector3.Zero;
            if (player.Team.Id == 1)
            {
                spawnpos = Team1Spawns.GetSpawnPosition();
            }
            else if (player.Team.Id == 2)
            {
                spawnpos = Team2Spawns.GetSpawnPosition();
            }
            spawnTransform = spawnTransform.ReplaceTranslation(spawnpos);
            spawnTransform = spawnTransform.LookAt(new Vector3(((Team1SpawnPosition + Team2SpawnPosition) / 2f).XY, spawnpos.Z));

            My.Gamemode.PlayerSpawnQueue.Spawn(player, spawnTransform, null);
        }

        /// <summary>
        /// During the bloodbath, killing an enemy on the server earns 10 XP. A hit with a missing
        /// agent, player data or team returns early and also skips base.AgentHit.
        /// </summary>
        public override void AgentHit(Agent agent, Agent source, int damage, bool death)
        {
            if (BloodbathEnabled)
            {
                if (agent == null || source == null)
                    return;

                BattlegroundsPlayerData sourcePlayerData = source.Player?.Get<BattlegroundsPlayerData>();
                BattlegroundsPlayerData agentPlayerData = agent.Player?.Get<BattlegroundsPlayerData>();

                if (sourcePlayerData == null || agentPlayerData == null)
                    return;

                if (sourcePlayerData.Team == null || agentPlayerData.Team == null)
                    return;

                if (!(agentPlayerData.Team.Id == sourcePlayerData.Team.Id) && death && Network.IsServer)
                {
                    source.GetPlayerData<BattlegroundsPlayerData>().EarnXp(10, Battlegrounds.Logic.Battlegrounds.XpRewards.Kill);
                }
            }

            base.AgentHit(agent, source, damage, death);
        }

        /// <summary>
        /// Guarded by BloodbathEnabled, so a repeated call does nothing. Spawn areas are built
        /// before living players are killed, so those deaths are queued and respawned by
        /// UpdateServer.
        /// </summary>
        public virtual void EnableBloodbathServer()
        {
            if (!BloodbathEnabled)
            {
                Team1Spawns = new SpawnpointPositions(Team1SpawnPosition, 5, 3);
                Team2Spawns = new SpawnpointPositions(Team2SpawnPosition, 5, 3);
                BloodbathEnabled = true;

                var players = Network.Players.Where(player => player != Network.ServerPlayer).ToList();
                for (int i = 0; i < players.Count(); i++)
                {
                    var pdata = players[i].Get<BattlegroundsPlayerData>();
                    if (pdata != null && pdata.Team != null && pdata.Team.Active)
                    {
                        if (pdata.IsAlive())
                        {
                            pdata.Agent.Get<HumanAgentData>().Die(HitAnimations.Instance.GetFallDeathAnimation(pdata.Agent, 100), true);
                        }
                    }
                }

                // Players who join later get the same session end time once they are initialized.
                BelroTo.Game.PlayersEventsManager.PlayerInitialized += delegate (Player player)
                {
                    BloodbathNetworkMessages.InitBloodbath.SendToClient(player, BattlegroundsServerController.SessionEndUTC.Hour, BattlegroundsServerController.SessionEndUTC.Minute);
                };

                // Clients already initialized, excluding the server's own player, are told now.
                BloodbathNetworkMessages.InitBloodbath.SendToInitializedClientsExcludeServer(BattlegroundsServerController.SessionEndUTC.Hour, BattlegroundsServerController.SessionEndUTC.Minute);
            }
        }

        BloodbathNetworkMessages _bbNetmsg;

        Label _waitingLabel;
        /// <summary>
        /// Makes sure the menu exists as a BattlegroundsMenu before rebuilding it, then docks the
        /// waiting label at the bottom center with 20 pixels of bottom padding.
        /// </summary>
        public virtual void EnableBloodbathClient()
        {
            BloodbathEnabled = true;

            if (IngameMenu == null)
            {
                IngameMenu = new BattlegroundsMenu(false);
            }
            ((BattlegroundsMenu)IngameMenu).BuildBasicMenu();

            _waitingLabel = new Label()
            {
                Text = "Battle ending soon, Bloodbath in progress...",
                Font = Gui1.Appearances.SongStd.Regular(45f),
                ForeColor = Color.White,
                Size = new Size(0, 60),
                Dock = DockStyle.Bottom
            };

            BelroTo.Game.NewGui.Add(_waitingLabel, Alignment.BottomCenter, new Padding(0, 0, 0, 20));
        }
    }



    public class BloodbathNetworkMessages
    {
        class InitialiseBloodbathNetworkAction : AbstractNetmsgAction
        {

            public override string Name
            {
                get { return "InitialiseBloodbathNetworkAction"; }
            }

            public IntNetworkElementBits _sessionEndHourUTC;
            public IntNetworkElementBits _sessionEndMinutesUTC;

            public InitialiseBloodbathNetworkAction()
            {
                _sessionEndHourUTC = new IntNetworkElementBits(this, 5, 0);
                _sessionEndMinutesUTC = new IntNetworkElementBits(this, 6, 0);
            }

            /// <summary>
            /// On the server connection, only a message whose sender is the server player starts
            /// the bloodbath. On a client, any received message enables it.
            /// </summary>
            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Server)
                {
                    if (sender != Network.ServerPlayer)
                        return;
                    BelroTo.ScheduledMode.EnableBloodbathServer();
                }
                else
                {
                    BelroTo.ScheduledMode.EnableBloodbathClient();
                }
            }
        }

        /// <summary>
        /// Static, so each new BloodbathNetworkMessages replaces the action that every sender uses.
        /// </summary>
        public static AbstractNetmsgAction InitBloodbath { get; private set; }

        public BloodbathNetworkMessages()
        {
            InitBloodbath = new InitialiseBloodbathNetworkAction();
        }
    }
}
