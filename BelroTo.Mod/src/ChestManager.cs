/*
 * Owns every chest in the match and drives them from a per-frame battle callback. The server
 * assigns ids, syncs new chests and existing state to initialized players, validates open requests
 * and records the result of openings. Clients run each chest's client update, show a "Press to
 * Open" label for a nearby chest the player is facing, send an open request when the interact key
 * is pressed, and fill a progress bar over the chest's OpeningTime. The label, progress bar and
 * raycast filter exist only on clients, and item data is loaded only on servers, so each half
 * assumes it runs on its own side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod;
using BelroTo.Mod.Gui1;
using BelroTo.Mod.Utils;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Newtonsoft.Json;

namespace BelroTo.Mod
{
    public class ChestManager
    {
        /// <summary>
        /// Shared list that chests add themselves to and remove themselves from through the
        /// manager's Add and Remove methods.
        /// </summary>
        public List<Chest> Chests = new List<Chest>();
        private ChestNetworkMessages _networkMessages;

        public Label OpeningLabel;
        private ProgressBar _openingProgressBar;

        private PhysicsFilter _raycastFilter;

        /// <summary>
        /// Limit on 1 minus the dot product between the player's forward vector and the chest
        /// direction. The label shows only when that dot is at least 0.75, roughly within 41
        /// degrees of straight ahead.
        /// </summary>
        private const float MAX_DOT = .25f;

        /// <summary>
        /// Horizontal distance, in world units, within which the player may open a chest. The
        /// client label and the server check both use it.
        /// </summary>
        private const float MAX_INTERACT_DISTANCE = 3;

        /// <summary>
        /// Stays null until the master server answers successfully, and stays null if the request
        /// fails.
        /// </summary>
        public List<UnlockableItemDto> UnlockableItems;

        public ChestManager()
        {
            _networkMessages = new ChestNetworkMessages();

            // Registers Update on every battle frame on both server and client.
            BattleEvent.BattleFrameStarted(Update);

            if (Network.IsClient)
            {
                _raycastFilter = PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.ObjectsAndTerrain, PhysicsQueryFlags.None, 0, PhysicsFilterType.ClosestAny);
                OpeningLabel = new Label()
                {
                    Text = "Press " + Helper.GetMappingName(MappedInputKey.Interact) + " to Open.",
                    Size = new Size(325, 75),
                    Position = new Point(200, 200),
                    ControlStyle = Appearances.WindowThinBorderWithMinShadow,
                    ForeColor = Color.White,
                    Font = Appearances.SongStd.Regular(40f),
                    Dock = DockStyle.None,
                    Visible = false
                };

                // The bar sits one fifth of the screen height above the bottom edge.
                float padding = UI.Size.Y / 5;

                _openingProgressBar = new ProgressBar()
                {
                    Size = new Size(400, 20),
                    Direction = ProgressBarDirection.Right,
                    Minimum = 0,
                    Maximum = 1,
                    ForeColor = Color.YellowGreen,
                    BackColor = Color.Black,
                    Visible = false
                };

                BelroTo.Game.NewGui.Add(_openingProgressBar, Alignment.BottomCenter, new Padding(0, 0, 0, padding));
                BelroTo.Game.NewGui.Add(OpeningLabel);
            }
            else
            {
                LoadItemData();
            }
        }

        private void LoadItemData()
        {
            My.MasterServer.Get("api/BattlegroundsServers/GetUnlockableItems", LoadItemDataHandleResponse);
        }
        private void LoadItemDataHandleResponse(MasterServer.ResponseToHttpTask task)
        {
            if (!task.Response.IsSuccessStatusCode)
            {
                return;
            }

            // Blocks on the response body before deserializing the list.
            UnlockableItems = JsonConvert.DeserializeObject<List<UnlockableItemDto>>(task.Response.Content.ReadAsStringAsync().Result);
        }

        private int _maxId;
        /// <summary>
        /// Creates chest and sends it to all initialized players
        /// </summary>
        public void AddNewChestServer(Chest chest, Prop prop)
        {
            if (!Network.IsServer) throw new Exception("Server-only method");
            // Ids start at 0 and rise by one per chest, so they stay unique for this manager even
            // after chests are removed.
            chest.Id = _maxId++;
            this.Chests.Add(chest);
            chest.Prop = prop;
            chest.SpawnChestProp();

            var players = Network.Players.Where(player =>
            {
                // Skips the server's own player and any player whose PlayerData is missing or not
                // yet initialized. SyncStateWithNewPlayer covers players who initialize later.
                return player != Network.ServerPlayer && player.Get<PlayerData>() != null && player.Get<PlayerData>().Initialized;
            });

            //Sync world chests
            foreach (var p in players)
            {
                chest.SendToPlayer(p);
            }
        }

        public virtual void RemoveChestServer(Chest c)
        {
            Chests.Remove(c);
        }

        /// <summary>
        /// Sync what chests are open or are inactive.
        /// </summary>
        public void SyncStateWithNewPlayer(Player player)
        {
            foreach (var c in Chests)
            {
                c.SendToPlayer(player);
            }
        }

        protected virtual void Update(float time)
        {

            #region SERVER ONLY
            // A dedicated server only runs the chest state machines. Every other instance takes
            // the client path below.
            if (Game.IsDedicatedServer)
            {
                for (int i = 0; i < Chests.Count; i++)
                {
                    Chests[i].UpdateServer(time);
                }
                return;
            }
            #endregion

            #region CLIENT
            for (int i = 0; i < Chests.Count; i++)
            {
                Chests[i].UpdateClient(time);
            }

            //...Don't show open chest label on an agent that hasn't spawned yet
            if (Network.MyPlayer.Agent == null || !Network.MyPlayer.Agent.IsAlive || !Chests.Any())
            {
                OpeningLabel.Visible = false;
                return;
            }

            // Picks the first chest in list order that is not open, allows the agent to interact
            // and lies within 3 units in 2D, which is not necessarily the nearest chest.
            Chest closest = Chests.FirstOrDefault(p => p.CurrentStatus != Chest.Status.Open &&
                p.CanInteract(Network.MyPlayer.Agent) &&
                GeomHelper.GetDistance2D(p.VisualEntity.Position.Translation, Network.MyPlayer.Agent.Position.Translation) < MAX_INTERACT_DISTANCE);

            if (closest != null) // Is there a chest nearby...
            {
                Vector3 directionChestFromPlayer = closest.VisualEntity.Position.Translation - Network.MyPlayer.Agent.Position.Translation;
                // A chest dead ahead gives a dot of 1 and a difference of 0, so the label shows. A
                // chest at right angles gives 0 and 1, so it hides.
                float dot = Network.MyPlayer.Agent.Position.Forward.Dot(directionChestFromPlayer.Normalize());
                float diffDot = (1 - dot);
                OpeningLabel.Visible = diffDot <= MAX_DOT;

                var chestPos = closest.VisualEntity.Position.Translation;
                Point chestScreenPos = new Point(World.View.Project(chestPos).XY);

                // Projected XY is scaled by UI.Size, so it is used as a fraction of the screen,
                // and the label is placed 80 pixels below the chest.
                OpeningLabel.Position = new Point(chestScreenPos.X * UI.Size.X, chestScreenPos.Y * UI.Size.Y + 80);
            }
            else
            {
                OpeningLabel.Visible = false;
            }

            // The request is sent whenever a chest is in range, even if the label is hidden
            // because the player faces away. The server still runs its own checks.
            if (MappedInputHandler.KeyClicked(MappedInputKey.Interact) && closest != null) // Is there a chest nearby...
            {
                PlayerControl.ResetMovement();
                InteractWithChestClient(closest.Id);
            }

            // While opening, the label is hidden and the bar advances. Otherwise the camera lock
            // set by InteractWithChestClient is released.
            if (_openingProgressBar.Visible)
            {
                OpeningLabel.Visible = false;
                UpdateProgressBar();
            }
            else
            {
                Camera.LookDirectionLocked = false;
            }
            #endregion
        }

        #region CLIENT
        /// <summary>
        /// Client: Server created a chest, so receive them!
        /// </summary>
        public void AddChestClient(Chest chest)
        {
            Chests.Add(chest);
            chest.SpawnChestProp();
        }

        /// <summary>
        /// Client: Open chest because server said so
        /// </summary>
        public void OpenChestClient(int chest_id)
        {
            var chest = Chests.FirstOrDefault(arg => arg.Id == chest_id);
            // The id must be in Chests, because an unknown id leaves chest null here.
            chest.OpenChestProp();
        }

        public void RemoveAllChests()
        {
            for (int id = 0; id < Chests.Count; id++)
            {
                // Scene entities are removed before the list is cleared, so no visual prop is left
                // behind.
                SuperKludge.RemoveEntity(Chests[id].VisualEntity);
            }

            Chests.Clear();
        }

        public void RemoveChestClient(int chest_id)
        {
            var c = Chests.FirstOrDefault(arg => arg.Id == chest_id);

            // An unknown id gives null, and removing null leaves the list unchanged.
            Chests.Remove(c);
        }

        /// <summary>
        /// Interacting with a chest (CLIENT only)
        /// </summary>
        public void InteractWithChestClient(int chestId)
        {
            PlayerControl.ResetMovement();

            ChestNetworkMessages.RequestOpenChest.SendToServer(chestId);

            // The camera stays locked until the progress bar hides or StopChestInteractionClient
            // runs.
            Camera.LookDirectionLocked = true;
        }

        /// <summary>
        /// Stops interacting with a chest (CLIENT only)
        /// </summary>
        public void StopChestInteractionClient()
        {
            _openingProgressBar.Visible = false;
            Camera.LookDirectionLocked = false;
        }
        #endregion

        #region BOTH CLIENT AND SERVER

        /// <summary>
        /// Timers
        /// </summary>
        public void StartInteractionWithChest(int chest_id)
        {
            // Interacting with a chest... It can be for an Agent that belongs to this machine...
            // or a remote agent.

            float maxTime = Chests.FirstOrDefault(p => p.Id == chest_id).OpeningTime;

            // Uses the client-only progress bar and Engine.Time, so the bar fills from 0 to 1 over
            // the chest's OpeningTime seconds.
            _openingProgressBar.Value = 0;
            _chestInteractionStart = Engine.Time;
            _chestInteractionFinish = Engine.Time + maxTime; //maximum length OpeningTime

            // Make the opening chest / loading thing visible
            _openingProgressBar.Visible = true;
        }

        private double _chestInteractionStart;
        private double _chestInteractionFinish;

        private void UpdateProgressBar()
        {
            // Elapsed time is divided by the window length and clamped to [0,1]. With OpeningTime
            // 2, one second in gives 0.5 and three seconds in gives 1.
            _openingProgressBar.Value = (float)((Mathf.Saturate((float)((Engine.Time - _chestInteractionStart) / (_chestInteractionFinish - _chestInteractionStart)))));
        }

        #endregion

        #region SERVER



        /// <summary>
        /// Stat modification, count
        /// </summary>
        public virtual void OnChestOpened(Chest chest, Agent a)
        {
            // Bots change no stats. For players, a quest event fires if QuestEvents is set, and
            // ChestStreak grows, which assumes ArenaPlayerData.
            if (a.Player != null)
            {
                BelroTo.QuestEvents?.OnPlayerLootedChest(a);
                a.GetPlayerData<ArenaPlayerData>().ChestStreak += 1;
            }
        }

        public bool ChestCanBeOpened(int chest_id, Player player)
        {
            var c = Chests.FirstOrDefault(chest => chest.Id == chest_id);

            if (c != null)
            {
                var agent = player?.Agent;
                // Requires an Inactive chest, a live agent for the player, the chest's own
                // CanInteract check and a 2D distance under 3. An unknown id or a missing player
                // agent returns false.
                return c.CurrentStatus == Chest.Status.Inactive &&
                    agent != null && agent.IsAlive &&
                    c.CanInteract(agent) &&
                    GeomHelper.GetDistance2D(c.VisualEntity.Position.Translation, agent.Position.Translation) < MAX_INTERACT_DISTANCE;
            }

            return false;
        }

        /// <summary>
        /// Player interacted with a chest with chest_id.
        /// </summary>
        public void OpenChest(int chest_id, Player player)
        {
            // Expects an existing chest id and a player agent, so ChestCanBeOpened is the check to
            // run first.
            Chests.FirstOrDefault(c => c.Id == chest_id).StartChestOpening(player.Agent);
        }

        /// <summary>
        /// Agent started attacking towards a chest.
        /// </summary>
        public void AssaultChest(int chest_id, Player player)
        {
            var c = Chests.FirstOrDefault(chest => chest.Id == chest_id);
            // Only arena chest types react. Both the attacker and the current opener are knocked
            // back from the chest, and then the attacker's client is told to stop interacting.
            if (c is DuelArenaChest || c is ArenaChest)
            {
                player.Agent.Get<HumanAgentData>().Combat.AgentOnHitKnockbackWall(player.Agent, c.VisualEntity, c.VisualEntity.Position.Translation);
                c.LastInteractedAgent.Get<HumanAgentData>().Combat.AgentOnHitKnockbackWall(c.LastInteractedAgent, c.VisualEntity, c.VisualEntity.Position.Translation);

                ChestNetworkMessages.StopChestInteraction.SendToClient(player);
            }
        }
        #endregion
    }
}
