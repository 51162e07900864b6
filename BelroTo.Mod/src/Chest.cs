/*
 * Models one loot chest across server and clients. The server moves a chest from Inactive to
 * Opening when an agent starts opening it, advances a timer each frame through UpdateServer,
 * grants the reward and marks it Open, then removes it on the next update. Clients get the chest
 * over the network, spawn its visual prop, play the lid animation when told the chest opened, and
 * drop it a few seconds later through UpdateClient. The opener is held in LastInteractedAgent,
 * which CancelInteraction, StopAgentOpening and ChestOpened read and clear, so those calls need
 * that agent to be set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod;
using BelroTo.Mod.Gui1.Controls.Hud;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    public class Chest
    {
        /// <summary>
        /// Created lazily on the first UpdateIcon call and added to the GUI once, then shown or
        /// hidden every frame.
        /// </summary>
        private LocationIndicator _locationIndicator;

        /// <summary>
        /// Seconds accumulated while Opening; CancelInteraction resets it to zero.
        /// </summary>
        private float _openingTimer;

        /// <summary>
        /// Fraction of the opening done, _openingTimer divided by OpeningTime.
        /// </summary>
        private float openingProgress;

        public enum Status
        {
            Inactive,
            Opening,
            Open
        }

        public bool ShowIndicator = false;

        /// <summary>
        /// Seconds an agent must keep opening before the reward is granted; also drives the special
        /// action length and the client progress bar.
        /// </summary>
        public int OpeningTime = 2;
        public int Id;
        public AgentAction OpeningAnimation;
        public Rarity SelectedReward;
        public Status CurrentStatus;
        public Prop Prop;
        public Entity VisualEntity;
        public Agent LastInteractedAgent;
        public int ActivatedPlayerId;
        /// <summary>
        /// World.Time when the client played the open animation; UpdateClient measures the despawn
        /// delay from it.
        /// </summary>
        public double OpenTime;
        /// <summary>
        /// Seconds after OpenTime before a client deletes an open chest.
        /// </summary>
        private const float CHEST_DEATH_TIME = 5;
        private UnlockableItemDto attempted_item_granted;
        protected Random _r = new Random();

        public Chest(Rarity rarity = Rarity.Effect)
        {
            OpeningAnimation = Assets.Get<AgentAction>("/mod/props/Chests/chest_open_lid/open_chest");
            // The reward rarity is fixed at construction; SpawnChestProp uses it as a key into
            // ChestTypes to choose the model.
            SelectedReward = BelroTo.Game.RewardsManager.GenerateRarity(rarity);
            CurrentStatus = Status.Inactive;
        }

        public virtual void SendToPlayer(Player player)
        {
            // The last argument is true only for DuelArenaChest and ArenaChest instances.
            ChestNetworkMessages.AddChest.SendToClient(player, Id, OpeningTime, Prop.Id, CurrentStatus, SelectedReward, this is DuelArenaChest || this is ArenaChest);
        }

        public virtual void Remove()
        {
            // On the server the removal is broadcast and the chest leaves the manager list. On a
            // client this path plays the open animation instead of deleting anything.
            if (Network.IsServer)
            {
                ChestNetworkMessages.RemoveChest.SendToInitializedClientsExcludeServer(Id);
                BelroTo.Game.ChestManager.RemoveChestServer(this);
            }
            else
            {
                BelroTo.Game.ChestManager.OpenChestClient(Id);
            }
        }

        public void UpdateServer(float time)
        {
            // Called once per server frame. Inactive chests do no work, Opening chests advance the
            // timer, and Open chests are removed.
            switch (CurrentStatus)
            {
                case Status.Inactive:
                    return;
                case Status.Opening:
                    ProcessActivatingTimer(time);
                    break;
                case Status.Open:
                    ProcessDespawnChest(time);
                    break;
                default:
                    // Reached only if Status gains a value without a case here.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void UpdateClient(float time)
        {
            UpdateIcon();
            // With the 5 second limit, a chest opened at World.Time 100 is deleted from the scene
            // and the client list on the first frame after 105.
            if (CurrentStatus == Status.Open && (World.Time - OpenTime) > CHEST_DEATH_TIME)
            {
                SuperKludge.RemoveEntity(VisualEntity);
                BelroTo.Game.ChestManager.RemoveChestClient(Id);
            }
        }

        public void UpdateIcon()
        {
            if (_locationIndicator == null)
            {
                _locationIndicator = new LocationIndicator();
                _locationIndicator.Type = LocationIndicator.IndicatorType.Chest;
                BelroTo.Game.NewGui.Add(_locationIndicator);
            }

            float dist = 0;
            // Distance stays 0 unless the local agent exists, is alive and has a valid id, and a
            // distance of 0 keeps the indicator hidden.
            if (Network.MyPlayer.Agent != null && Network.MyPlayer.Agent.IsAlive && Network.MyPlayer.Agent.Id != -1)
            {
                dist = GeomHelper.GetDistance(Network.MyPlayer.Agent.Position.Translation, VisualEntity.Position.Translation);
            }

            bool is_in_player_team = false;
            // In lobby modes the indicator needs an ArenaGamemode and team 1. Otherwise the player
            // must be in the Arena minigame. Each cast assumes the local PlayerData has that
            // subtype.
            if (Gamemode.ModeIsPartOfLobby())
            {
                is_in_player_team = BelroTo.Game is ArenaGamemode && ((ArenaPlayerData)Network.MyPlayer.Get<PlayerData>()).Team.Id == 1;
            }
            else
            {
                is_in_player_team = ((DuelPlayerData)Network.MyPlayer.Get<PlayerData>()).CurrentMiniGame == DuelPlayerData.MiniGameType.Arena;
            }

            // Shown only for a chest that is not open, more than 5 units away, when the team check
            // passes and ShowIndicator is set. Nearby chests rely on the opening label instead.
            if (CurrentStatus != Status.Open && dist > 5 && is_in_player_team && ShowIndicator)
            {
                ControlHelper.UpdateControlPos(_locationIndicator, VisualEntity.Position.Translation, Vector3.Zero);
                _locationIndicator.Visible = true;
            }
            else
            {
                _locationIndicator.Visible = false;
            }
        }

        private void ProcessActivatingTimer(float time)
        {
            // Opening continues only while the opener is still in the Special combat action;
            // anything else cancels it.
            if (LastInteractedAgent == null || LastInteractedAgent.Get<HumanAgentData>().Combat.SpecificCombat.Action != CombatAction.Special)
            {
                CancelInteraction(LastInteractedAgent);
            }

            _openingTimer += time;
            // OpeningTime is an int, but the float timer makes this a float division: with
            // OpeningTime 2, 0.5 seconds gives 0.25.
            openingProgress = _openingTimer / OpeningTime;
            if (_openingTimer >= OpeningTime)
            {
                ChestOpened();
            }
        }

        private void ProcessDespawnChest(float time)
        {
            // Called as soon as the chest is Open, so a server chest is removed on the update
            // after ChestOpened.
            Remove();
        }

        /// <summary>
        /// What happens when a valid agent starts interacting with the chest.
        /// (Who is opening or whether it is a Bot doesn't matter)
        /// Agent will be locked until it stops interacting with the chest or
        /// the opening "animation" is done.
        /// </summary>
        /// <param name="agent">Agent who is opening the chest</param>
        public virtual void StartChestOpening(Agent agent)
        {
            // The special action is given OpeningTime + 1, so the default 2 passes 3. It outlasts
            // the opening timer, which cancels the chest if the action ends first.
            agent.Get<HumanAgentData>().Combat.SpecificCombat.StartSpecialAction(SpecialActionHandler.SpecialActionsTypes.ChestOpening, OpeningTime + 1);
            CurrentStatus = Status.Opening;
            ActivatedPlayerId = agent.GetPlayerData<PlayerData>().Id;
            LastInteractedAgent = agent;
            // If the agent dies mid-opening, it resets the chest. The handler is never removed; a
            // later call for an agent that is no longer the opener is ignored.
            agent.Died += CancelInteraction;
        }

        public virtual bool CanInteract(Agent a)
        {
            return true;
        }

        /// <summary>
        /// When agent has no longer interacted with the chest (dies or the animation is done)
        /// </summary>
        public void CancelInteraction(Agent agent)
        {
            // Calls for an agent other than the current opener are ignored.
            if (agent != LastInteractedAgent)
            {
                return;
            }

            // The client or bot is told to stop only while the agent is still alive and valid. The
            // chest state below is reset in every other case.
            if (LastInteractedAgent != null && LastInteractedAgent.IsAlive && LastInteractedAgent.Id != -1)
            {
                // The client or bot is released first, and StopAgentOpening clears
                // LastInteractedAgent.
                StopAgentOpening(false);
            }

            ActivatedPlayerId = 0;
            _openingTimer = 0;
            openingProgress = 0;
            CurrentStatus = Status.Inactive;
        }

        protected virtual void StopAgentOpening(bool stop_action = true)
        {
            if (LastInteractedAgent.Player != null)
            {
                ChestNetworkMessages.StopChestInteraction.SendToClient(LastInteractedAgent.Player);
            }
            else
            {
                var bot = LastInteractedAgent.GetBot<Bot>();
                if (bot != null)
                {
                    bot.TargetChest = null;
                }
            }

            LastInteractedAgent = null;
        }

        protected virtual void ChestOpened()
        {
            // Only agents controlled by a player receive the reward; bots can still open the
            // chest.
            if (LastInteractedAgent.Player != null)
            {
                BelroTo.Game.RewardsManager.GrantChestToPlayer(LastInteractedAgent.Player, SelectedReward);
            }

            BelroTo.Game.ChestManager.OnChestOpened(this, LastInteractedAgent);
            // StopAgentOpening clears LastInteractedAgent, so it must run after the two calls
            // above that use that agent.
            StopAgentOpening();
            CurrentStatus = Status.Open;
        }

        ///////////////////////////////
        /// CHEST PROPS
        ///////////////////////////////
        public void SpawnChestProp()
        {
            VisualEntity = new Entity();
            // The prop position is raised by Vector3.Up and then aligned to the ground. The
            // alignment flag is true only for DuelArenaChest.
            VisualEntity.Position = Prop.Position.Translate(Vector3.Up).GetAlignedToGround(this is DuelArenaChest);

            // A rarity that is not one of the four ChestTypes keys makes this lookup throw
            // KeyNotFoundException.
            Blueprint blueprint = AssetsHelper.Blueprint(ChestTypes[SelectedReward]);

            if (Game.IsDedicatedServer)
            {
                // A dedicated server keeps only the positioned entity and skips the model,
                // animator and scene.
                return;
            }

            VisualEntity.AddAnimatedModelInstance(blueprint.GetModel(), -1, blueprint.GetModelTransform());

            var animator = new Animator(Assets.Get<Skeleton>("/mod/props/Chests/Chest_RIG"));
            VisualEntity.Animator = animator;

            VisualEntity.EndUpdate();
            VisualEntity.Scene = World.Scene;
        }

        public void OpenChestProp()
        {
            VisualEntity.Animator.Play(0, OpeningAnimation.Animation, OpeningAnimation.StartTime,
                OpeningAnimation.EndTime, OpeningAnimation.Duration, AnimatorWrapMode.Single, 1f, null,
                OpeningAnimation.FadeInDuration, OpeningAnimation.FadeOutDuration);
            // Marking the chest Open here also starts the CHEST_DEATH_TIME countdown in
            // UpdateClient.
            CurrentStatus = Status.Open;
            OpenTime = World.Time;
        }

        ///////////////////////////////
        /// STATIC VARS
        ///////////////////////////////
        public static Dictionary<Rarity, string> ChestTypes = new Dictionary<Rarity, string>()
        {
            { Rarity.Bronze, "/mod/props/Chests/Chest_Bronze/Chest_Bronze_Closed_01" },
            { Rarity.Silver, "/mod/props/Chests/Chest_Silver/Chest_Silver_Closed_01" },
            { Rarity.Gold, "/mod/props/Chests/Chest_Gold/Chest_Gold_Closed_01" },
            { Rarity.Royal, "/mod/props/Chests/Chest_Rare/Chest_Rare_Closed_01" }
        };
    }
}
