using System;
using System.Collections.Generic;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.OutputEntries;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.InputEntries;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers
{
    /// <summary>
    /// Runs crafting on both sides of the network. On the server, StartCrafting checks the request
    /// and adds a timed process to a handler that is advanced after each battle frame.
    /// FinishCrafting then swaps ingredients for outputs on the character, posts the whole
    /// character to the master server, and sends the change to the player's client or lets an AI
    /// character re-evaluate its order. On the client, CraftItemClient and StartProductionClient
    /// send the request, switch the client state to Crafting, show a progress bar and lock the
    /// camera. StopCraftingClient undoes that, and UpdateClientInput cancels on any action key.
    /// </summary>
    internal class EpicCraftingController
    {
        /// <summary>
        /// Both callbacks are static because a field initializer cannot refer to instance members.
        /// FinishCrafting handles completion and StopCraftingProcess handles a stop.
        /// </summary>
        private readonly ProcessesHandler<CraftingProcess> _processes =
            new ProcessesHandler<CraftingProcess>(1.0f, FinishCrafting, StopCraftingProcess);

        public EpicCraftingController()
        {
            // Processes advance when each battle frame ends. Each constructed controller adds its
            // own subscription.
            BattleEvent.BattleFrameEnded(Update);
        }

        public void StartCrafting(EpicCharacter character, CraftingAction action, PropGridCellObject prop = null)
        {
            var craftingProcess = action.GetCraftingProcess(character, prop);
            // The process is rejected when the action yields no process for this character, when
            // it needs a production prop and none is given, or when the prop sits on land owned by
            // another player. Ground crafting (prop null) skips the ownership check.
            if (craftingProcess == null || (prop == null && action.PropForProduction != null) || (prop != null && OwnershipGrid.BelongsToSomeoneElse(prop, character.Player)))
            {
                // A player is sent CraftingFailed. An AI character has its current order updated
                // instead, so it is not left waiting on a process that never started.
                if (character.ControlledState == ControlledState.Player)
                {
                    EpicNetworkCrafting.CraftingFailed.SendToClient(character.Player.EnginePlayer);
                } else {
                    character.AiSettings.CurrentOrder.Update(character);
                }
                return;
            }
            _processes.Add(craftingProcess);
            if (character.ControlledState == ControlledState.Player)
            {
                // Only player-controlled characters get the crafting animation. It faces the
                // production prop's global position, or the character's own position when crafting
                // on the ground.
                EpicControllers.Animation.StartAnimation(new AnimationProcess
                {
                    AnimationList = ActionAnimationInfo.FakeCrafting(),
                    Character = character,
                    PropPosition = prop?.Position.GetGlobalTransform() ?? character.Position
                });
            }
        }

        public void StopCraftingForAgent(EpicCharacter character)
        {
            // Called from EpicControllers.OnAgentKilled and for aborts. The animation is stopped
            // here too, because the handler's stop callback for crafting does nothing.
            _processes.StopForAgent(character);
            if (character.ControlledState == ControlledState.Player)
            {
                EpicControllers.Animation.StopAnimation(character);
            }
        }

        public void Update(float frameTime)
        {
            _processes.Update(frameTime);
        }

        private static void StopCraftingProcess(CraftingProcess process)
        {
        }

        /// <summary>
        /// The animation is stopped before eligibility is checked, so it ends on the failure path
        /// as well as on success.
        /// </summary>
        private static void FinishCrafting(CraftingProcess process)
        {
            var character = process.Character;
            if (process.Character.ControlledState == ControlledState.Player)
            {
                EpicControllers.Animation.StopAnimation(character);
            }
            // Eligibility is checked again at completion. When it fails, nothing is consumed or
            // produced, and the failure is reported the same way as in StartCrafting.
            if (!process.CheckEligibility())
            {
                global::BelroTo.Sdk.Internals.Game.Message("Cant craft :(!");
                if (character.ControlledState == ControlledState.Player)
                {
                    EpicNetworkCrafting.CraftingFailed.SendToClient(character.EngineAgent.Player);
                } else {
                    character.AiSettings.CurrentOrder.Update(character);
                }
                return;
            }
            // These lists collect only what changed, so the player's client can be sent the
            // changes instead of the full inventory.
            var removedItemIds = new List<long>();
            var removedResources = new List<EpicResource>();
            var items = new List<EpicItem>();
            var resources = new List<EpicResource>();
            foreach (var ingredient in process.Ingredients)
            {
                if (ingredient is EpicResource resource)
                {
                    removedResources.Add(resource);
                    character.RemoveResource(resource);
                } else {
                    if (ingredient is EpicItem item)
                    {
                        removedItemIds.Add(item.Id);
                        character.RemoveItem(item);
                    } else {
                        // An ingredient that is neither a resource nor an item throws here.
                        // Ingredients removed earlier in the loop stay removed. A null ingredient
                        // also ends up here, because a type pattern never matches null.
                        throw new Exception("Weird ingridient type");
                    }
                }
            }
            // The blueprint is reported to the client as removed. The type patterns above never
            // let a null in, so RemoveAll only drops a null blueprint, which happens when the
            // process has none.
            removedResources.Add(process.Blueprint);
            removedResources.RemoveAll(res => res == null);
            foreach (var outputComponent in process.Action.ResourcesOutput)
            {
                // Each output is built with a quality and a quantity computed by the process for
                // that entry. Its EntryType decides whether it goes to the items or the resources
                // list for the client, and every result is added to the character.
                var result = outputComponent.CreateResultWithQualityAndQuantityModifier(process.CalculateQuality(outputComponent), process.CalculateQuantity(outputComponent));
                if (outputComponent.EntryType == EpicEntryType.Item)
                {
                    items.Add((EpicItem)result);
                } else {
                    resources.Add((EpicResource)result);
                }
                character.AddContent(result);
            }
            // The full mapped character is posted after its contents change, for player and AI
            // characters alike.
            My.Gamemode.MasterServer.SerializeAndPost("Api/Characters/UpdateCharacter", CharacterMapper.Map(character));
            if (character.ControlledState == ControlledState.Player)
            {
                // Sends the player's client the new items and resources, together with the removed
                // item ids and resources, before the success message.
                character.SynchronizeAgentContents(items, removedItemIds, resources, removedResources);
                EpicNetworkCrafting.CraftingSuccess.SendToClient(character.Player.EnginePlayer);
            } else {
                character.AiSettings.CurrentOrder.Update(character);
            }
        }

        public void UpdateClientInput()
        {
            // Any action key aborts. The local state is reset first, then the server is told to
            // stop.
            if (InputHandler.AnyActionKeyClicked())
            {
                StopCraftingClient();
                EpicNetworkCrafting.AbortCrafting.SendToServer();
            }
        }

        internal void CraftItemClient(CraftingAction action)
        {
            EpicNetworkCrafting.StartCrafting.SendToServer(action.Id);
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.Crafting;
            // The progress bar runs from the current world time to that time plus the action's
            // duration. It is registered under the name StopCraftingClient removes.
            BelroTo.Game.GuiManager.AddControl("ActionProgressBar", new DurableActionProgressBar(World.Time, World.Time + action.TimeToComplete));
            BelroTo.Game.GuiManager.ShowControl("ActionProgressBar");
            Camera.LookDirectionLocked = true;
        }

        internal void StartProductionClient(CraftingAction action, PropGridCellObject prop)
        {
            // Production names the prop by its grid tile id, so the server can find the production
            // prop it checks in StartCrafting.
            EpicNetworkCrafting.StartProducing.SendToServer(action.Id, PropObjectMapper.GridTileId(prop));
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.Crafting;
            BelroTo.Game.GuiManager.AddControl("ActionProgressBar", new DurableActionProgressBar(World.Time, World.Time + action.TimeToComplete));
            BelroTo.Game.GuiManager.ShowControl("ActionProgressBar");
            Camera.LookDirectionLocked = true;
        }

        public void StopCraftingClient()
        {
            // Returns the client to the Spawned state, removes the progress bar and unlocks the
            // camera. This reverses the two start methods above.
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.Spawned;
            BelroTo.Game.GuiManager.RemoveControl("ActionProgressBar");
            Camera.LookDirectionLocked = false;
        }
    }
}
