/*
 * Runs building construction on both sides of the network: server methods validate and start
 * placing or stage-construction processes, and client methods switch the local state, camera lock
 * and progress bar. Server processes live in one ConstructionProcessesHandler ticked from every
 * battle frame; each CheckFinish call either leaves a process running or ends it through
 * FinishConstructionProcess or StopConstructionProcess. Finishing either advances the construction
 * site to its next stage or replaces it with the finished prop, then reports the result to the
 * master server. Progress is pushed to players near the site's tile on the Buildings grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Sdk.Logging;
using ControlledState = BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.ControlledState;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers
{
    internal class EpicConstructingController
    {
        private static readonly EpicLogger Logger = new EpicLogger(typeof(EpicConstructingController));
        /// <summary>
        /// Passed to the process handler and also added to a process's CurrentInterval on every
        /// CheckFinish call, so each check is counted as half a second.
        /// </summary>
        private const float UpdateInterval = 0.5f;
        /// <summary>
        /// Progress broadcasts happen once CurrentInterval reaches this value: 5 / 0.5 means every
        /// tenth check.
        /// </summary>
        private const float ConstructionProgressUpdateInterval = 5f;

        /// <summary>
        /// Holds both placing and construction processes; StopForAgent on it serves both stop paths
        /// below.
        /// </summary>
        private readonly ProcessesHandler<ConstructingProcess> _constructingProcesses;

        public EpicConstructingController()
        {
            // The static finish and stop methods are handed over as callbacks, so the handler
            // decides when they run.
            _constructingProcesses = new ConstructionProcessesHandler(UpdateInterval, FinishConstructionProcess, StopConstructionProcess);
            // Subscribes Update to the battle frame start, so processes only advance while frames
            // are raised.
            BattleEvent.BattleFrameStarted(Update);
        }

        private void Update(float time)
        {
            _constructingProcesses.Update(time);
        }

        /// <summary>
        /// Starts placing a construction site: the agent must be allowed to start the action and
        /// the finished prop must fit at the position, otherwise the client is told to stop placing
        /// and nothing is created.
        /// </summary>
        public void StartPlacingConstructionSite(EpicCharacter character, BuildingAction action, GridTransform position)
        {
            var propPosition = position.GetGlobalTransform();

            var propValidationResult = EpicPropValidation.ValidatePropPosition(action.FinishedProp.ModelById(), propPosition, action.FinishedProp, character.Player);
            if (!action.CanBeStartedByAgent(character) || propValidationResult != PropValidationResult.CorrectPosition)
            {
                Logger.Error($"{character.FamilyName} cannot start {action.MachineName}, position validation result is {propValidationResult}");
                EpicNetworkConstructing.StopPlacingConstructionSite.SendToClient(character.Player.EnginePlayer);
                return;
            }

            // A null process aborts the same way as a failed validation, with the client told to
            // stop placing.
            var placingProcess = BuildingActionStage.GetPlacingConstructionProcess(character, action, position);
            if (placingProcess == null)
            {
                Logger.Error($"{character.FamilyName} failed to start {action.MachineName}");
                Game.Message("Error, Placing process == null " + propValidationResult, uint.MaxValue);
                EpicNetworkConstructing.StopPlacingConstructionSite.SendToClient(character.Player.EnginePlayer);
                return;
            }

            // Only SmallProps near the origin are collected. Each one whose box intersects the box
            // of the first stage model is removed and reported to the master server, clearing
            // small clutter from under the new site.
            var propsAtPosition = EpicHelper.GetPropsAroundPosition(position.GlobalOrigin, new PropGridType[1] { PropGridType.SmallProps }, new PropGridType[0]);
            // The clearing box uses the stage 0 model, while the validation above used the
            // finished prop's model.
            var boxNew = PropsHelper.GetPropBox(placingProcess.BuildingAction.Stages[0].Model, position.GetGlobalTransform());

            // ToList evaluates the intersection filter for every prop before any RemoveProp call
            // runs.
            propsAtPosition
                .Where(prop => EpicPropValidation.CheckPropIntersection(boxNew, prop))
                .ToList()
                .ForEach((prop) =>
                {
                    prop.RemoveProp();
                    My.Gamemode.MasterServer.Post("api/Construction/DeconstructProp/" + prop.Id);
                });

            // The process is registered only after the clearing, so it starts on cleared ground.
            _constructingProcesses.Add(placingProcess);
            EpicControllers.Animation.StartAnimation(new AnimationProcess
            {
                AnimationList = ActionAnimationInfo.FakeCrafting(),
                Character = character,
                PropPosition = propPosition,
            });
            Logger.Info($"{character.FamilyName} started placing {action.FinishedProp.Name}");
        }

        /// <summary>
        /// Stops whatever process the handler holds for this agent and ends its animation.
        /// </summary>
        public void StopPlacingSiteByAgent(EpicCharacter character)
        {
            _constructingProcesses.StopForAgent(character);
            EpicControllers.Animation.StopAnimation(character);
        }

        /// <summary>
        /// Starts timed work on an existing construction site. A null process sends
        /// StopConstruction with false to the player, and nothing else changes.
        /// </summary>
        public void StartConstructionProcess(EpicCharacter character, PropGridCellObject propObject)
        {
            var constructionProcess = BuildingAction.GetConstructingProcess(character, propObject);

            if (constructionProcess == null)
            {
                Logger.Error($"{character.FamilyName} failed to start construction process on {propObject}");
                EpicNetworkConstructing.StopConstruction.SendToClient(character.Player.EnginePlayer, false);
            }
            else
            {
                ((ConstructionSiteProp)constructionProcess.PropObject.Prop).Status = ConstructionSitePropStatus.ConstructionInProgress;
                constructionProcess.PropObject.UpdateProp();

                // A process with progress above zero is resuming earlier work, so the site
                // animation and nearby players are synced to that progress before the timer runs
                // on.
                if (constructionProcess.GetProgress() > 0f)
                {
                    (constructionProcess.PropObject.Prop as ConstructionSiteProp)?.UpdateConstructionAnimation(constructionProcess.GetProgress(), constructionProcess.GetProgress() >= 1f);
                    var players = GridHelper.PropGrids[(int)PropGridType.Buildings].Tiles[constructionProcess.PropObject.Position.Tile.TileId].GetPlayersInTileRadius(5, false).Distinct();

                    foreach (var player in players)
                    {
                        EpicNetworkConstructing.UpdateConstructionState.SendToClient(player, PropObjectMapper.GridTileId(constructionProcess.PropObject), constructionProcess.GetProgress(), false);
                    }
                }

                // Every player-controlled agent still inside the site's container has its
                // container interaction ended and its client told to close the site interaction.
                foreach (var containedAgent in EpicControllers.Containers.GetAgentsForContainers(((ConstructionSiteProp)constructionProcess.PropObject.Prop).Container))
                {
                    if (containedAgent.ControlledState == ControlledState.Player)
                    {
                        EpicControllers.Constructing.FinishPlayerInteraction(containedAgent.EngineAgent.Player);
                        EpicNetworkConstructing.FinishConstructionSiteInteraction.SendToClient(containedAgent.EngineAgent.Player);
                    }
                }

                // The process is added last, after the prop state and container interactions are
                // settled.
                _constructingProcesses.Add(constructionProcess);
                EpicControllers.Animation.StartAnimation(new AnimationProcess
                {
                    AnimationList = ActionAnimationInfo.FakeCrafting(),
                    Character = character,
                    PropPosition = propObject.Position.GetGlobalTransform(),
                });
                Logger.Info($"{character.FamilyName} successfully started construction of {constructionProcess.BuildingAction.FinishedProp.MachineName} on {propObject}");
            }
        }

        public void StopConstructionProcessByAgent(EpicCharacter character)
        {
            _constructingProcesses.StopForAgent(character);
            EpicControllers.Animation.StopAnimation(character);

        }

        /// <summary>
        /// Called by the handler when a process's end time has passed. The final eligibility check
        /// can still reject it, in which case it takes the normal stop path and the client gets
        /// StopConstruction with false.
        /// </summary>
        private static void FinishConstructionProcess(ConstructingProcess process)
        {
            EpicControllers.Animation.StopAnimation(process.Character);
            if (!process.CheckEligibility())
            {
                Logger.Error($"{process.Character.FamilyName} failed final eligibility check for construction process {process.BuildingAction.MachineName} on prop {process.PropObject}");
                StopConstructionProcess(process);
                EpicNetworkConstructing.StopConstruction.SendToClient(process.Character.Player.EnginePlayer, false);
                return;
            }

            EpicNetworkConstructing.StopConstruction.SendToClient(process.Character.Player.EnginePlayer, true);
            var siteProp = (ConstructionSiteProp)process.PropObject.Prop;

            // Wall props also notify the walls controller that one more piece is done.
            if (process.PropObject.PropType.HasGroup(GroupType.GroupWall))
            {
                EpicControllers.Walls.OnSinglePropFinished((WallConstructionProp)process.PropObject.Prop);
            }

            // newQuality taken from current action on stage, but container will be cleared, so stage container will be recalculated to zero
            process.PropObject.Quality = process.BuildingAction.Stages[process.StageIndex].CalculateQuality(process);
            bool isLast;
            // Example: with three stages, StageIndex 2 is the last one and turns the site into the
            // finished prop; StageIndex 0 or 1 keeps the site and moves it on a stage.
            if (process.StageIndex == process.BuildingAction.Stages.Count - 1)
            {
                isLast = true;
                // The site logic is dropped, the type becomes the finished prop with model 0, and
                // ConstructPropLogic attaches new logic before UpdateProp publishes it.
                process.PropObject.Prop = null;
                process.PropObject.PropType = process.BuildingAction.FinishedProp;
                process.PropObject.ModelId = 0;
                ConstructPropLogic(process.Character, process.PropObject);
                process.PropObject.UpdateProp();
            }
            else
            {
                isLast = false;
                // The incremented Stage doubles as the model id. The container is emptied for the
                // next stage's resources and the site returns to ContainerMode.
                siteProp.Stage++;
                process.PropObject.ModelId = siteProp.Stage;
                siteProp.Container.Clear();
                siteProp.Status = ConstructionSitePropStatus.ContainerMode;
                process.PropObject.UpdateProp();
                // Progress is reset only after UpdateProp has run.
                siteProp.ConstructionProgress = 0f;
            }

            // PropLogic is null when the finished type gets no logic from ConstructPropLogic.
            var dto = new ConstructingResultDto
            {
                IsLastStage = isLast,
                PropId = new GridTileIdDto(process.PropObject.Position.GridId, process.PropObject.Position.TileId, process.PropObject.LocalId),
                PropTypeId = process.PropObject.PropType.Id,
                Quality = process.PropObject.Quality,
                PropLogic = process.PropObject.Prop?.Map()
            };

            My.Gamemode.MasterServer.SerializeAndPost("api/Construction/UpgradeConstructionStage", dto);
            Game.Message("FinishConstructionProcess!!", uint.MaxValue);
            // A home is assigned only when the last stage produced a prop in GroupHome.
            if (dto.IsLastStage && process.PropObject.PropType.HasGroup(GroupType.GroupHome))
            {
                SetPlayerHome(process.Character.Player, process.PropObject);
            }

            var agent = process.Character;
            // AI agents have their current order re-evaluated once the work ends; players get no
            // such update.
            if (agent.ControlledState == ControlledState.Ai)
            {
                agent.AiSettings.CurrentOrder.Update(agent);
            }
        }

        /// <summary>
        /// Opens the container of a construction site for the player. A missing prop or one that is
        /// not a construction site is logged and ignored.
        /// </summary>
        public void RegisterPlayerInteraction(int gridId, int tileId, int propId, Player player)
        {
            var prop = PropGrid.GetProp(gridId, tileId, propId);
            if (!(prop?.Prop is ConstructionSiteProp constructionSiteProp))
            {
                Logger.Error($"Construction site interaction requested for missing or unsupported prop {gridId}/{tileId}/{propId}");
                return;
            }

            EpicControllers.Containers.StartInteractionWithContainer(EpicHelper.GetEpicAgent(player), constructionSiteProp.Container, prop);
        }

        public void FinishPlayerInteraction(Player player) => EpicControllers.Containers.StopInteractionsForAgent(EpicHelper.GetEpicAgent(player));

        /// <summary>
        /// Records the home as a grid/tile id on the player, sends the same id to that player's
        /// client, and posts the prop's Id to the master server.
        /// </summary>
        public static void SetPlayerHome(EpicPlayer player, PropGridCellObject homeObject)
        {
            player.SelectedHome = PropObjectMapper.GridTileId(homeObject);
            EpicNetworkConstructing.SetPlayerHome.SendToClient(player.EnginePlayer, PropObjectMapper.GridTileId(homeObject));
            My.Gamemode.MasterServer.Post($"api/Players/SetHome/{player.Id}?propId={homeObject.Id}");
        }

        /// <summary>
        /// Ends a process without completing it. If the prop is still a construction site, its
        /// animation keeps the reached progress and it returns to ContainerMode, so resources can
        /// be added again.
        /// </summary>
        private static void StopConstructionProcess(ConstructingProcess process)
        {
            if (process.PropObject.Prop is ConstructionSiteProp constructionSiteProp)
            {
                constructionSiteProp.UpdateConstructionAnimation(process.GetProgress(), process.GetProgress() >= 1f);
                constructionSiteProp.Status = ConstructionSitePropStatus.ContainerMode;
            }

            // Nearby players, deduplicated with Distinct, get the current progress with the flag
            // set to true.
            foreach (Player player in GridHelper.PropGrids[(int)PropGridType.Buildings].Tiles[process.PropObject.Position.Tile.TileId].GetPlayersInTileRadius(5, false).Distinct())
            {
                EpicNetworkConstructing.UpdateConstructionState.SendToClient(player, PropObjectMapper.GridTileId(process.PropObject), process.GetProgress(), true);
            }

            process.PropObject.UpdateProp();
            var agent = process.Character;

            // As in the finish path, AI agents re-evaluate their current order.
            if (agent.ControlledState == ControlledState.Ai)
            {
                agent.AiSettings.CurrentOrder.Update(agent);
            }
        }

        /// <summary>
        /// Chooses the logic object for a finished prop by group, in a fixed order: Container wins
        /// over SettlementBase, which wins over Home. A settlement base also in GroupHome gets the
        /// flag set, starts with no settlement and is owned by the builder's player. Any other type
        /// gets no logic.
        /// </summary>
        public static void ConstructPropLogic(EpicCharacter character, PropGridCellObject propObject)
        {
            if (propObject.PropType.HasGroup(GroupType.GroupContainer))
            {
                propObject.Prop = new EpicContainerProp(propObject);
            }
            else if (propObject.PropType.HasGroup(GroupType.GroupSettlementBase))
            {
                propObject.Prop = new SettlementBaseProp(propObject, propObject.PropType.HasGroup(GroupType.GroupHome))
                {
                    Owner = character.Player,
                    Settlement = null
                };
            }
            else if (propObject.PropType.HasGroup(GroupType.GroupHome))
            {
                propObject.Prop = new HomeProp(propObject);
            }
            else
            {
                propObject.Prop = null;
            }
        }

        /// <summary>
        /// Refreshes the progress bar added when placing or constructing started.
        /// </summary>
        public void UpdateClientState()
        {
            ((DurableActionProgressBar)BelroTo.Game.GuiManager.GetControl("ActionProgressBar")).Update();
        }

        /// <summary>
        /// Any action key cancels placing: the server is told, and the local state is reset right
        /// away without waiting for a reply.
        /// </summary>
        public void UpdateClientPlacingInput()
        {
            if (InputHandler.AnyActionKeyClicked())
            {
                EpicNetworkConstructing.StopPlacingConstructionSite.SendToServer();
                StopPlacingSiteProcessClient();
            }
        }

        /// <summary>
        /// Same cancel rule for construction, sending StopConstruction with true.
        /// </summary>
        public void UpdateClientConstructingInput()
        {
            if (InputHandler.AnyActionKeyClicked())
            {
                EpicNetworkConstructing.StopConstruction.SendToServer(true);
                StopConstructionProcessClient();
            }
        }

        /// <summary>
        /// Client side of placing: sets the state, sends the action id and a GridTransform built
        /// from the selected entity's position, and shows a bar running from now until now plus the
        /// first stage's TimeToComplete.
        /// </summary>
        public void StartPlacingSiteClient(BuildingAction action, Entity selected)
        {
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.PlacingConstruction;
            EpicNetworkConstructing.StartPlacingConstructionSite.SendToServer(action.Id, new GridTransform(selected.Position, 2));
            BelroTo.Game.GuiManager.AddControl("ActionProgressBar", new DurableActionProgressBar(World.Time, World.Time + action.Stages[0].TimeToComplete));
            BelroTo.Game.GuiManager.ShowControl("ActionProgressBar", false);

            // Camera look direction stays locked until StopPlacingSiteProcessClient releases it.
            Camera.LookDirectionLocked = true;
        }

        /// <summary>
        /// Undoes StartPlacingSiteClient: back to Spawned, progress bar removed, camera unlocked.
        /// </summary>
        public void StopPlacingSiteProcessClient()
        {
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.Spawned;
            BelroTo.Game.GuiManager.RemoveControl("ActionProgressBar");

            Camera.LookDirectionLocked = false;
        }

        /// <summary>
        /// Asks the server to start work on the prop by grid, tile and local id, then locks the
        /// camera and shows a bar for this stage's TimeToComplete.
        /// </summary>
        public void StartConstructionClient(PropGridCellObject propObject, BuildingActionStage stage)
        {
            EpicNetworkConstructing.StartConstruction.SendToServer(propObject.Position.GridId, propObject.Position.TileId, propObject.LocalId);
            
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.Constructing;
            Camera.LookDirectionLocked = true;

            BelroTo.Game.GuiManager.AddControl("ActionProgressBar", new DurableActionProgressBar(World.Time, World.Time + stage.TimeToComplete));
            BelroTo.Game.GuiManager.ShowControl("ActionProgressBar", false);
            Camera.LookDirectionLocked = true;
        }

        /// <summary>
        /// Undoes StartConstructionClient in the same way as the placing stop.
        /// </summary>
        public void StopConstructionProcessClient()
        {
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.Spawned;
            BelroTo.Game.GuiManager.RemoveControl("ActionProgressBar");
            Camera.LookDirectionLocked = false;
        }

        /// <summary>
        /// Fills the "Building" panel with the site's action, stage, contained resources, progress
        /// and in-progress flag, then refreshes and shows it.
        /// </summary>
        internal void UpdateEpicGuiConstructionProcessPanel(BuildingAction action, int constructionStage, List<EpicResource> containedResources, bool constructionInProgress, float progress)
        {
            var ui = (EpicGuiConstructionProcessPanel)BelroTo.Game.GuiManager.GetControl("Building");
            ui.FillConstructionSiteContents(action, constructionStage, containedResources, progress, constructionInProgress);
            ui.Refresh();
            BelroTo.Game.GuiManager.ShowControl("Building", true);
        }

        /// <summary>
        /// Closing the panel also returns the client state to Spawned.
        /// </summary>
        internal void CloseGuiConstructionProcessPanel()
        {
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.Spawned;
            BelroTo.Game.GuiManager.HideControl("Building");
        }

        /// <summary>
        /// Adds the construction-specific end test to the generic handler; the callbacks passed in
        /// are the two static methods above.
        /// </summary>
        private class ConstructionProcessesHandler : ProcessesHandler<ConstructingProcess>
        {
            public ConstructionProcessesHandler(float updatesInterval, Action<ConstructingProcess> finishProcessAction,
                Action<ConstructingProcess> stopProcessAction) : base(updatesInterval, finishProcessAction, stopProcessAction)
            {
            }

            /// <summary>
            /// Returns true exactly when the process has been ended through one of the callbacks.
            /// Validity is tested first, so an invalid process is stopped even if its end time has
            /// passed.
            /// </summary>
            protected override bool CheckFinish(ConstructingProcess process)
            {
                Game.Message("Checking finish " + World.Time);
                Game.Message("Will finish at " + process.EndTime);

                // Example: CurrentInterval goes 0.5, 1.0, ... and reaches 5.0 on the tenth call,
                // which triggers a broadcast and resets it to zero.
                process.CurrentInterval += UpdateInterval;
                if (!process.IsValid)
                {
                    _stopProcessAction(process);
                    return true;
                }

                if (process.CurrentInterval >= ConstructionProgressUpdateInterval)
                {
                    process.CurrentInterval = 0f;
                    ((ConstructionSiteProp) process.PropObject.Prop).UpdateConstructionAnimation(process.GetProgress(), false);
                    var players = GridHelper.PropGrids[(int)PropGridType.Buildings].Tiles[process.PropObject.Position.Tile.TileId].GetPlayersInTileRadius(5, false).Distinct();

                    foreach (var player in players)
                    {
                        EpicNetworkConstructing.UpdateConstructionState.SendToClient(player, PropObjectMapper.GridTileId(process.PropObject), process.GetProgress(), false);
                    }
                }

                // The comparison is strict: a check at exactly EndTime waits one more interval. On
                // finish, the animation is forced to full and nearby players get progress 1 with
                // the flag true before the finish callback runs.
                if (process.EndTime < World.Time)
                {
                    ((ConstructionSiteProp)process.PropObject.Prop).UpdateConstructionAnimation(1f, true);
                    var players = GridHelper.PropGrids[(int)PropGridType.Buildings].Tiles[process.PropObject.Position.Tile.TileId].GetPlayersInTileRadius(5, false).Distinct();

                    foreach (var player in players)
                    {
                        EpicNetworkConstructing.UpdateConstructionState.SendToClient(player, PropObjectMapper.GridTileId(process.PropObject), 1f, true);
                    }

                    _finishProcessAction(process);
                    return true;
                }

                return false;
            }
        }
    }
}
