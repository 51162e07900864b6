/*
 * Runs harvesting from props and from the ground, on both server and client. The server starts a
 * timed process after checking the action and land ownership. Processes advance at the start of
 * each battle frame. FinishHarvesting removes the prop, if any, grants rounded resource amounts,
 * notifies the player or the AI order, and posts the result to the master server. After each
 * update, any prop whose process was removed this update has the remaining processes on it
 * stopped. The client checks ownership locally, sends the start request and shows a progress bar
 * until UpdateClientInput or StopHarvestingClient clears it.
 */
using System;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
using BelroTo.Common;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using ControlledState = BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.ControlledState;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers
{
    internal class EpicHarvestingController
    {
        /// <summary>
        /// FinishHarvesting runs on completion and StopHarvestingServer on a stop. Both are static
        /// because field initializers cannot reference instance members.
        /// </summary>
        private readonly ProcessesHandler<HarvestingProcess> _processes =
            new ProcessesHandler<HarvestingProcess>(1.0f, FinishHarvesting, StopHarvestingServer);

        public EpicHarvestingController()
        {
            // Harvesting advances at battle frame start, while crafting advances at frame end.
            BattleEvent.BattleFrameStarted(Update);
        }

        private void Update(float time)
        {
            _processes.Update(time);
            // A finished prop harvest removes the prop. Any other process that the handler reports
            // as removed in this update and that had a prop therefore cancels every remaining
            // process on that same prop. Example: two characters harvest one tree, the first
            // finishes, and the second character's process is stopped in the same frame.
            foreach (var process in _processes.LastRemovedProcesses.Where(process => process.Prop != null))
            {
                var prop = process.Prop;
                _processes.StopForPredicate(harvestingProcess => harvestingProcess.Prop == prop);
            }
        }

        public void StartHarvesting(EpicCharacter character, PropGridCellObject prop)
        {
            // A null process means no harvesting applies to this prop and character, and nothing
            // happens. An ownership failure also returns without replying to the client or the AI.
            var process = HarvestingProcess.ForPropAndAgent(prop, character);
            if (process != null)
            {
                if (OwnershipGrid.BelongsToSomeoneElse(prop, character.Player))
                {
                    return;
                }
                _processes.Add(process);
                if (character.ControlledState == ControlledState.Player)
                {
                    // An action whose MachineName contains "Dig" plays the digging animation.
                    // Every other action plays the generic harvest animation.
                    EpicControllers.Animation.StartAnimation(new AnimationProcess
                    {
                        AnimationList = process.HarvestingAction.MachineName.Contains("Dig") ? ActionAnimationInfo.FakeDigging() : ActionAnimationInfo.FakeHarvest(),
                        Character = character,
                        PropPosition = prop.Position.GetGlobalTransform()
                    });
                }
            }
        }

        public void StartHarvesting(EpicCharacter character, HarvestingAction action)
        {
            // The ground harvest checks ownership at the character's own position. The failure
            // reply goes to the player's client, or re-evaluates the order of an AI character.
            if (!action.CanBeStartedByAgent(character) || OwnershipGrid.BelongsToSomeoneElse(character.PositionOrigin, character.Player))
            {
                if (character.ControlledState == ControlledState.Player)
                {
                    EpicNetworkHarvesting.StopHarvesting.SendToClient(character.Player.EnginePlayer);
                } else {
                    character.AiSettings.CurrentOrder.Update(character);
                }
                return;
            }
            // Reached only after CanBeStartedByAgent passed, so the action is expected to return a
            // process for this character.
            var process = action.ForAgent(character);
            _processes.Add(process);
            if (character.ControlledState == ControlledState.Player)
            {
                EpicControllers.Animation.StartAnimation(new AnimationProcess
                {
                    AnimationList = process.HarvestingAction.MachineName.Contains("Dig") ? ActionAnimationInfo.FakeDigging() : ActionAnimationInfo.FakeHarvest(),
                    Character = character,
                    PropPosition = character.Position
                });
            }
        }

        public void StopHarvestingForAgent(EpicCharacter character)
        {
            // Stops the processes for this character through the handler. For each stopped
            // process, StopHarvestingServer then resets the animation and any AI order.
            _processes.StopForAgent(character);
        }

        private static void StopHarvestingServer(HarvestingProcess process)
        {
            global::BelroTo.Sdk.Internals.Game.Message("StopHarvestingServer");
            // Only AI characters need their order re-evaluated on a stop. Players receive the stop
            // through the network messages in the client methods.
            if (process.Character.ControlledState != ControlledState.Player)
            {
                process.Character.AiSettings.CurrentOrder.Update(process.Character);
            }
            EpicControllers.Animation.StopAnimation(process.Character);
        }

        private static void FinishHarvesting(HarvestingProcess process)
        {
            var character = process.Character;
            // The animation is stopped before eligibility is checked, so it ends whether or not
            // the harvest pays out.
            EpicControllers.Animation.StopAnimation(character);
            if (!process.CheckEligibility())
            {
                if (character.ControlledState == ControlledState.Player)
                {
                    EpicNetworkHarvesting.StopHarvesting.SendToClient(character.Player.EnginePlayer);
                } else {
                    character.AiSettings.CurrentOrder.Update(character);
                }
                return;
            }
            var prop = process.Prop;
            // For ground harvests the prop is null, and nothing is removed.
            prop?.RemoveProp();
            // Each amount is the entry's base quantity times the process's modifier, rounded with
            // Math.Round's default to-even rule. For example, a modifier of 1.25 and a quantity of
            // 3 give 3.75, which becomes 4; a product of 2.5 becomes 2.
            var resources = process.HarvestingAction.ResourcesOutput.Select(entry => new EpicResource(entry.Type, process.CalculateQuality(entry), (int)Math.Round(process.CalculateQuantityModifier(entry) * entry.Quantity))).ToList();
            foreach (var resource in resources)
            {
                process.Character.AddResource(resource);
            }
            if (character.ControlledState == ControlledState.Player)
            {
                // The player's client receives the granted resources so it can show them.
                EpicNetworkHarvesting.FinishHarvesting.SendToClient(process.Character.Player.EnginePlayer, resources);
            } else {
                character.AiSettings.CurrentOrder.Update(character);
            }
            // Ground harvests post only the resources, to a per-character endpoint. Prop harvests
            // post a DTO that also carries the prop's id and version.
            if (prop == null)
            {
                My.Gamemode.MasterServer.SerializeAndPost($"api/Harvesting/ProcessHarvesting/{process.Character.Id}", resources.Select(resource => ResourceMapper.Map(resource)).ToList());
            } else
            {
                My.Gamemode.MasterServer.SerializeAndPost("api/Harvesting/ProcessHarvestingProp", new HarvestingResultDto()
                {
                    Prop = prop.Id,
                    PropVersion = prop.Version,
                    CharacterId = process.Character.Id,
                    ResourcesToAdd = resources.Select(resource => ResourceMapper.Map(resource)).ToList()
                });
            }
        }

        /// <summary>
        /// The cast expects the control that StartHarvestingActionClient registered under this
        /// name. A control of any other type throws InvalidCastException.
        /// </summary>
        public void UpdateClientState()
        {
            ((DurableActionProgressBar)BelroTo.Game.GuiManager.GetControl("ActionProgressBar")).Update();
        }

        /// <summary>
        /// Any action key cancels harvesting, the way it cancels crafting: the local state is
        /// cleared first, then the server is told to stop.
        /// </summary>
        public void UpdateClientInput()
        {
            if (InputHandler.AnyActionKeyClicked())
            {
                StopHarvestingClient();
                EpicNetworkHarvesting.StopHarvesting.SendToServer();
            }
        }

        /// <summary>
        /// Returns the client to Spawned, removes the progress bar and unlocks the camera, which
        /// reverses StartHarvestingActionClient.
        /// </summary>
        public void StopHarvestingClient()
        {
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.Spawned;
            BelroTo.Game.GuiManager.RemoveControl("ActionProgressBar");
            Camera.LookDirectionLocked = false;
        }

        public void StartHarvestingClient(HarvestingAction action)
        {
            // Checks ownership on the client at the local agent's position, matching the server's
            // position-based check, and gives immediate feedback without sending a request.
            if (OwnershipGrid.BelongsToSomeoneElseClient(Network.MyPlayer.Agent.Position.Translation))
            {
                GeneralClientMessages.AddMessage("Area belongs to someone else", GuiColor.Red);
                return;
            }
            EpicNetworkHarvesting.StartHarvestingAction.SendToServer(action.Id);
            // For each tool entry, First takes the first contained item that matches. If no item
            // matches, it throws InvalidOperationException after the request has already been
            // sent.
            StartHarvestingActionClient(action, action.Tools.Select(entry => EpicClientController.Self.MyCharacter.ContainedItems.First(entry.Matches)).ToList());
        }

        public void InteractWithHarvestable(PropGridCellObject prop)
        {
            // Picks the harvesting action for this prop from the character's contents. The items
            // it returns through the out parameter are passed on as the tools.
            var action = HarvestingAction.ForPropAndContents(prop, EpicClientController.Self.MyCharacter.Contents, out var items);
            if (action != null)
            {
                if (!OwnershipGrid.BelongsToSomeoneElseClient(prop))
                {
                    // The server locates the prop by its grid id, tile id and local id.
                    EpicNetworkHarvesting.StartHarvestingProp.SendToServer(prop.Position.Grid.Id, prop.Position.TileId, prop.LocalId);
                    StartHarvestingActionClient(action, items);
                } else {
                    GeneralClientMessages.AddMessage("Area belongs to someone else", GuiColor.Red);
                }
            } else
            {
                global::BelroTo.Sdk.Internals.Game.Message("Didnt find appropriate harvesting action");
            }
        }

        private void StartHarvestingActionClient(HarvestingAction action, System.Collections.Generic.List<EpicItem> tools)
        {
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.Harvesting;
            // The bar spans the current world time to that time plus the action's TimeToComplete,
            // which matches the handling in the crafting client methods.
            BelroTo.Game.GuiManager.AddControl("ActionProgressBar", new DurableActionProgressBar(World.Time, World.Time + action.TimeToComplete));
            BelroTo.Game.GuiManager.ShowControl("ActionProgressBar");
            Camera.LookDirectionLocked = true;
        }
    }
}
