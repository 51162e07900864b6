/*
 * Runs per-frame combat, movement and projectile cleanup for agents through battle and game frame
 * callbacks registered in the constructor. When the process is not a client, UpdateAgents handles
 * scheduled team swaps, bending, melee collisions, hit handling and combat updates for all agents,
 * and then applies the queued hit results. On a client it updates combat only for the local agent
 * and gives nearby agents visual updates. Hit reactions gathered through AddHitResult live in
 * _hitResults until ApplyHitResults runs the highest-priority one per target. Hit statistics are
 * copied into pending lists for a background task, guarded by a flag, and projectiles due for
 * removal wait in a static dictionary that RemoveArrows drains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Threading.Tasks;
using BelroTo.Common.Common;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat;
using BelroTo.Common.Master.Dto.Statistics;
using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Melee;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Horses;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Sdk.Logging;
using Engine = BelroTo.Sdk.Internals.Engine;
using Network = BelroTo.Sdk.Internals.Network.Network;
using Vector3 = BelroTo.Sdk.Internals.Vector3;

namespace BelroTo.Mod
{
    internal class Combat
    {

        private readonly CombatNetworkMessages _networkMessages;
        public readonly Battlegrounds.Logic.Combat.CombatEvents CombatEvents;
        private readonly MovementRules _movementRules;
        private readonly HitAnimations _hitAnimations;
        public bool CollectHitStatistics => true;
        public readonly Battlegrounds.Logic.Projectiles AgentProjectiles;
        /// <summary>
        /// A null delegate lets every agent be hit; AgentCanAttackAgent calls it with the victim
        /// first and the attacker second.
        /// </summary>
        public Func<Agent, Agent, bool> AgentCanBeHitByAgent;
        public Func<Agent, Agent, bool> AgentCanDamageAgent;
        public Dictionary<CombatType, Dictionary<CombatAction, AbstractCombatActionHandler>> CombatActionHandlers = new Dictionary<CombatType, Dictionary<CombatAction, AbstractCombatActionHandler>>();
        /// <summary>
        /// Holds the hit reactions collected for each target during one frame; ApplyHitResults runs
        /// only one per target and then empties the dictionary.
        /// </summary>
        private Dictionary<HumanAgentData, List<AgentHitResultAction>> _hitResults = new Dictionary<HumanAgentData, List<AgentHitResultAction>>();
        private static readonly EpicLogger Logger = new EpicLogger(typeof(Combat));
        public static bool Verbose = false;
        /// <summary>
        /// Hit records for statistics; once either list holds more than 20 entries, UpdateAgents
        /// moves both into the pending lists.
        /// </summary>
        public List<MeleeHitInfo> MeleeHitInfos = new List<MeleeHitInfo>();
        public List<RangedHitInfo> RangedHitInfos = new List<RangedHitInfo>();
        public string GameVersion = Sdk.Internals.Game.ReleaseVersion;
        /// <summary>
        /// Set on the frame loop before the statistics task starts and cleared in that task's
        /// finally block, so no second batch is taken while one is still being built.
        /// </summary>
        private bool _statisticsTaskInProgress = false;
        private List<MeleeHitInfo> _pendingMeleeHitInfos = new List<MeleeHitInfo>();
        private List<RangedHitInfo> _pendingRangedHitInfos = new List<RangedHitInfo>();
        public double LastTimeSwitchedWeapon;
        /// <summary>
        /// Left null on a dedicated server, where the constructor never creates it.
        /// </summary>
        public Battlegrounds.Logic.Combat.Melee.TargetLocker TargetLocker;

        public Combat()
        {
            MappedInputConfig.LoadConfig();

            BattleEvent.BattleFrameStarted(UpdateAgents, true);
            BattleEvent.BattleFrameStarted(RemoveArrows, true);

            BattleEvent.GameFrameStarted(OnGameFrameStarted, true);

            // The end-of-game-frame collision check is registered only on the server, in addition
            // to the MeleeCollisionsController.Update call inside UpdateAgents.
            if (Network.IsServer)
            {
                BattleEvent.GameFrameEnded(FirstCollisionCheck, true);

            }

            BattleEvent.BattleFrameEnded(RemoveArrows, true);
            BattleEvent.BattleFrameEnded(OnBattleFrameEnded, true);

            _networkMessages = new CombatNetworkMessages();
            _hitAnimations = new HitAnimations();
            _movementRules = new MovementRules();
            CombatEvents = new Battlegrounds.Logic.Combat.CombatEvents();
            AgentProjectiles = new Battlegrounds.Logic.Projectiles();
            MainCombatDebug.Init();
            BowCombatDebug.Init();
            if(!Sdk.Internals.Game.IsDedicatedServer)
                TargetLocker = new Battlegrounds.Logic.Combat.Melee.TargetLocker();
        }

        private void FirstCollisionCheck(float time)
        {
            MeleeCollisionsController.Update();
        }

        /// <summary>
        /// A dedicated server or offline game updates the movement visuals of every live agent with
        /// physics on every frame. Otherwise the work is spread out: the local agent, agents within
        /// sqrt(800) ≈ 28.3 units of the camera, and agents whose Id % 5 equals counter. For
        /// example, with counter 2, agent 12 is updated and agent 13 waits for counter 3, so
        /// distant agents are refreshed once every five frames.
        /// </summary>
        private void OnBattleFrameEnded(float time)
        {
            if (Sdk.Internals.Game.IsDedicatedServer || (!Network.IsServer && !Network.IsClient))
            {
                foreach (var agent in World
                    .Agents
                    .Where(agent =>
                        agent.Valid &&
                        agent.IsAlive &&
                        agent.MovementPhysics))
                {
                    agent.Get<HumanAgentData>().MovementVisual.Update(agent, time);
                }
            }
            else
            {
                foreach (var agent in World
                    .Agents
                    .Where(agent =>
                    {
                        // Agents with no user data are rejected here, before Get<HumanAgentData>
                        // is called on them in the loop body.
                        if (!agent.Valid || agent.UserData == null)
                        {
                            return false;
                        }

                        if (agent == PlayerControl.MyAgent
                            || agent.Id % CHECK_COUNT == counter
                            || (Camera.ViewerPosition.Translation - agent.Position.Translation).LengthSqr() < 800f)
                        {
                            return agent.IsAlive && agent.MovementPhysics;
                        }

                        return false;
                    }))
                {
                    agent.Get<HumanAgentData>().MovementVisual.Update(agent, time);
                }
            }


            // counter cycles through 0..4, and each value selects a different fifth of the distant
            // agents.
            counter++;

            if (counter >= CHECK_COUNT)
                counter = 0;
        }

        private const int CHECK_COUNT = 5;
        private int counter = 0;

        /// <summary>
        /// Skipped on a dedicated server; when no LogicCamera exists, the null-conditional call
        /// does nothing.
        /// </summary>
        private void OnGameFrameStarted(float time)
        {
            if (Sdk.Internals.Game.IsDedicatedServer)
            {
                return;
            }
            My.Gamemode.LogicCamera?.BasicCameraUpdateFrameStart(time);
        }


        /// <summary>
        /// Creates a target's list when its first hit arrives, so a target can collect several
        /// results in one frame; they are resolved later in ApplyHitResults.
        /// </summary>
        public void AddHitResult(HumanAgentData agentData, AgentHitResultAction hitResult)
        {
            if (!_hitResults.ContainsKey(agentData))
            {
                _hitResults.Add(agentData, new List<AgentHitResultAction>());
            }

            _hitResults[agentData].Add(hitResult);
        }

        /// <summary>
        /// Aggregate keeps the result with the higher Priority, and because the comparison is
        /// strict, a tie goes to the later entry: a KickedHitResult (6) added before a
        /// BashedHitResult (6) leaves the bash to execute. Each list holds at least one item
        /// because AddHitResult always appends after creating it. A failing target is logged as a
        /// warning while the other targets still run, and the final Clear stops results from
        /// carrying into the next frame.
        /// </summary>
        private void ApplyHitResults()
        {
            foreach (var hitResultPair in _hitResults)
            {
                try
                {
                    hitResultPair
                        .Value
                        .Aggregate((action, resultAction) =>
                            (action.Priority > resultAction.Priority ? action : resultAction))
                        .Execute();
                }
                catch (Exception e)
                {
                    Engine.Log(LogType.Warning, e.ToString());
                }
            }

            _hitResults.Clear();
        }

        private void Target(Entity source, Vector3 position)
        {
            Gui.Message("hit GROUND");
        }

        /// <summary>
        /// Maps each projectile entity to the World.Time after which it is detached; a value of 0
        /// means it is detached at the next RemoveArrows call.
        /// </summary>
        public static Dictionary<Entity, double> ProjectilesToRemove = new Dictionary<Entity, double>();

        private void RemoveArrows(float time)
        {
            // The loop runs over a copy so that entries can be removed from the shared dictionary
            // inside it.
            foreach (var item in new Dictionary<Entity, double>(ProjectilesToRemove))
            {
                if (item.Key.Scene != null)
                {
                    // Entries whose time is 0 or already past are detached from the scene and
                    // dropped from the dictionary; later entries stay until a future frame.
                    if (item.Value == 0 || item.Value < World.Time)
                    {
                        item.Key.Scene = null;
                        ProjectilesToRemove.Remove(item.Key);
                    }
                }
            }

            // On a dedicated server, a zero InitialProjectileVelocity is read as not yet recorded,
            // and it is filled from the entity's current linear velocity.
            if(Sdk.Internals.Game.IsDedicatedServer)
            {
                foreach (var entity in ProjectilesToRemove.Keys.Where(a=> a.Get<ProjectileData>().InitialProjectileVelocity == Vector3.Zero))
                {
                    entity.Get<ProjectileData>().InitialProjectileVelocity = entity.GetLinearVelocity();
                }
            }
            
        }

        public static PhysicsMaterial ArrowPhysics = null;

        /// <summary>
        /// Any live player (other than the server player) whose PlayerData reports a due team swap
        /// is killed with a fall-death animation and then reported through AgentHit with itself as
        /// attacker and 0 damage.
        /// </summary>
        private void CheckScheduledTeamSwaps()
        {
            foreach (Player player in Network.Players.Where(player => player != Network.ServerPlayer
                && player.Agent != null
                && player.Agent.IsAlive
                && player.UserData != null
                && player.Get<PlayerData>().ShouldSwapTeamsNow()))
            {
                player.Agent?.Get<HumanAgentData>()?.Die(HitAnimations.Instance.GetFallDeathAnimation(player.Agent,100));
                BelroTo.Game.AgentHit(player?.Agent,player?.Agent,0,true);
            }
        }

        private void UpdateAgents(float time)
        {
            // A client does nothing until its own PlayerData exists.
            if(Network.IsClient && Network.MyPlayer?.Get<PlayerData>() == null)
            {
                return;
            }
            // Order on the server or offline: swaps, bending, melee collisions, HandleHits for
            // each agent, combat updates, then ApplyHitResults, so results queued during this
            // frame are applied only after every agent has been updated.
            if (!Network.IsClient)
            {
                CheckScheduledTeamSwaps();
                foreach (var agent in World
                    .Agents
                    .Where(agent =>
                        agent.Valid &&
                        agent.IsAlive &&
                        agent.MovementPhysics))
                {
                    agent.Get<HumanAgentData>().MovementVisual.UpdateBending(agent, time);
                }

                MeleeCollisionsController.Update();

                foreach (var agent in World
                    .Agents
                    .Where(agent => 
                        agent.IsAlive && 
                        agent.UserData is HumanAgentData &&
                        agent.Get<HumanAgentData>().Combat != null))
                {
                    agent.Get<HumanAgentData>().Combat.HandleHits();
                    // HitDetected is cleared right after HandleHits so each frame starts detection
                    // from false.
                    agent.Get<HumanAgentData>().Combat.HitDetected = false;

                    if (agent.Player != null && agent.Player.Valid)
                    {
                        // Copies the owning player's input flags and look direction into the agent
                        // before the combat update reads them.
                        agent.Get<HumanAgentData>().ControlFlags = (AgentControlFlags)agent.Player.ControlFlags;
                        agent.LookDir = agent.Player.ControlDirection;
                    }

                }

                foreach (var agent in World
                    .Agents
                    .Where(agent =>
                        agent.IsAlive &&
                        agent.UserData is HumanAgentData &&
                        agent.Get<HumanAgentData>().Combat != null))
                {
                    // Each agent's update is wrapped on its own so that one exception does not
                    // skip the remaining agents.
                    try
                    {
                        agent.Get<HumanAgentData>().Combat.UpdateAgentCombat(time);
                    }
                    catch (Exception e)
                    {
                        Engine.Log(LogType.Error, $"Error while updating combat: {e}");
                    }
                }

                ApplyHitResults();
    
                // For example, 21 melee and 3 ranged records trigger a batch: both lists are
                // copied, both are cleared, and the task is started. While a task is still running
                // the lists keep growing until it finishes.
                if (CollectHitStatistics && (RangedHitInfos.Count > 20 || MeleeHitInfos.Count > 20) && !_statisticsTaskInProgress)
                {
                    _statisticsTaskInProgress = true;
                    _pendingMeleeHitInfos = MeleeHitInfos.ToList();
                    _pendingRangedHitInfos = RangedHitInfos.ToList();
                    MeleeHitInfos.Clear();
                    RangedHitInfos.Clear();
                    new Task(() => SendHitStatistics()).Start();
                }
            }
            else
            {
                // On a client only the local agent runs full combat logic.
                if (PlayerControl.MyAgent != null && PlayerControl.MyAgent.IsAlive)
                {
                    try
                    {
                        PlayerControl.MyAgent.Get<HumanAgentData>().Combat.UpdateAgentCombat(time);
                    }
                    catch (Exception e)
                    {
                        Engine.Log(LogType.Error, $"Error while updating combat: {e}");
                    }
                }

                // Agents within 50 units of the camera get only visual updates; the local agent is
                // skipped for UpdateVisualCombat because its combat already ran above.
                foreach (var agent in TransformHelper.GetAgentInRange
                (Camera.ViewerPosition.Translation, 50, false)
                    .Where(agent =>
                        agent.Valid &&
                        agent.IsAlive &&
                        agent.UserData != null &&
                        agent.Get<HumanAgentData>().Spawned))
                {
                    if (agent.MovementPhysics)
                    {
                        agent.Get<HumanAgentData>().MovementVisual.UpdateBending(agent, time);
                    }
                    if (agent != Network.MyPlayer.Agent)
                        agent.Get<HumanAgentData>().Combat.SpecificCombat.UpdateVisualCombat(time);
                }
            }

            // Movement logic runs only for the local agent on a client; elsewhere it runs for
            // every valid live agent, humans with physics through MovementLogic.UpdateAgent and
            // horses through their own MovementLogic.
            if (Network.IsClient)
            {
                if (PlayerControl.MyAgent != null && PlayerControl.MyAgent.Valid && PlayerControl.MyAgent.IsAlive)
                {
                    PlayerControl.MyAgent.Get<HumanAgentData>().MovementLogic.UpdateAgent(PlayerControl.MyAgent, time);
                }
            }
            else
            {
                foreach (var agent in World
                    .Agents
                    .Where(agent => agent.Valid && agent.IsAlive))
                {
                    if (agent.UserData is HumanAgentData && agent.MovementPhysics)
                    {
                        agent.Get<HumanAgentData>().MovementLogic.UpdateAgent(agent, time);
                    }
                    else if(agent.UserData is HorseAgentData)
                    {
                        agent.Get<HorseAgentData>().MovementLogic.Update(agent, time);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the summary from the batch of hit records taken from the frame loop before the
        /// task started, and then empties that batch.
        /// </summary>
        private void SendHitStatistics()
        {
            Logger.Info($"SendHitStatistics start");
            try
            {
                var dataToSend = new StatisticsSummaryDto();

                dataToSend.CommonInfo = new CommonInfoDto
                {
                    GameVersion = GameVersion
                };
                dataToSend.MeleeHitInfos = _pendingMeleeHitInfos
                    .Select(a => a.Map())
                    .ToList();
                dataToSend.RangedHitInfos = _pendingRangedHitInfos
                    .Select(a => a.Map())
                    .ToList();
                _pendingMeleeHitInfos.Clear();
                _pendingRangedHitInfos.Clear();

                Logger.Info($"SendHitStatistics end, sent {dataToSend.MeleeHitInfos.Count + dataToSend.RangedHitInfos.Count}");
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
            finally
            {
                // Cleared in finally so that a failure while building the summary still lets
                // UpdateAgents start the next batch.
                _statisticsTaskInProgress = false;
            }
        }

        /// <summary>
        /// Swaps the argument order for the AgentCanBeHitByAgent delegate, which takes the victim
        /// first, and allows the attack when no delegate is set.
        /// </summary>
        public static bool AgentCanAttackAgent(Agent attacker, Agent victim)
        {
            var combatLogic = BelroTo.Game.LogicCombat;
            return combatLogic.AgentCanBeHitByAgent == null || combatLogic.AgentCanBeHitByAgent.Invoke(victim, attacker);
        }

        /// <summary>
        /// Does nothing when the configured arrow count is 0. Otherwise it creates an entity in the
        /// world scene whose model carries only the given scaling, places it forwardAdjustment
        /// along the transform's forward axis, shows it, and hands it to the projectile manager if
        /// one exists.
        /// </summary>
        public static void SpawnProjectileModel(Transform pos, Model model, float forwardAdjustment, Transform scaling)
        {
            if (ManualConfig.MyConfig.ArrowsNumber == 0) return;

            var projectileModel = new Sdk.Internals.Entity
            {
                Scene = World.Scene
            };
            projectileModel.AddModelInstance(
                model,
                Transform.Identity.ReplaceScaling(scaling.Scaling));
            projectileModel.EndUpdate();
            projectileModel.Position = pos.TranslateForward(forwardAdjustment);

            Helper.SetVisible(projectileModel, true);


            BelroTo.Game.ProjectilesManager?.AddProjectile(projectileModel);
        }

        /// <summary>
        /// Schedules immediate removal. An entry already due (time ≤ World.Time) is left as is; a
        /// future one, such as 120 at time 100, is reset to 0 so that the next RemoveArrows
        /// detaches it.
        /// </summary>
        public static void RemoveProjectile(Entity source)
        {
            if (ProjectilesToRemove.ContainsKey(source) && ProjectilesToRemove[source] <= World.Time) return;

            if (!ProjectilesToRemove.ContainsKey(source))
            {
                ProjectilesToRemove.Add(source, 0);
            }
            else
            {
                ProjectilesToRemove[source] = 0;
            }
        }
    }

}
