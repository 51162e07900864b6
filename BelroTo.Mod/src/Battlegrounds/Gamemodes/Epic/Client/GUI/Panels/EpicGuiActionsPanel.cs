/*
 * Builds and runs the client-side actions panel, which lists the building, crafting and harvesting
 * actions for the local character, colours each one by whether it can be started, and launches the
 * chosen one. The three category buttons copy one of the shared action lists into the
 * EpicActionContents element. That element calls back into DefineActionColor and
 * CanBeStartedByAgent for display, and raises StartAction when an entry is picked. Each callback
 * finds the full action again by matching its MachineName against the entry's ActionName. The
 * panel then closes before handing off to the harvesting, construction-placement or crafting flow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Elements;
using static BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers.EpicControllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels
{
    /// <summary>
    /// A fixed panel whose layout is built once in the constructor. Only the item list inside
    /// _actionContents changes, each time a category button calls SetActionList.
    /// </summary>
    internal class EpicGuiActionsPanel : GuiPanel
    {
        public const string Name = "ActionsPanel";

        /// <summary>
        /// The list element shared by all three categories. Its contents are replaced rather than
        /// recreated whenever the category changes.
        /// </summary>
        private readonly EpicActionContents _actionContents;

        private readonly List<BuildingAction> _buildingActions;

        private readonly List<CraftingAction> _craftingActions;

        private readonly List<HarvestingAction> _harvestingActions;

        public EpicGuiActionsPanel()
        {
            BackColor = new GuiColor(0x88D3D3D3u);
            // These keep references to the lists held by EpicTypesClasses.Self, so later changes
            // to those lists show up on the next category click.
            _craftingActions = EpicTypesClasses.Self.CraftingActions;
            _harvestingActions = EpicTypesClasses.Self.HarvestingActions;
            _buildingActions = EpicTypesClasses.Self.BuildingActions;

            // The minimum and maximum heights are both 60, which pins the outer layout's height.
            // The width is left at -1.
            var vLayout = new GuiVBoxLayout
                              {MinSize = new GuiSize(-1, 60), MaxSize = new GuiSize(-1, 60), HorizontalAlignment = GuiHorizontalAlignment.Left};
            vLayout.AddChild(new PanelHeader(Close, 30, 10, "Actions"));
            vLayout.AddSeparator(0.5f);

            GuiHBoxLayout hLayout = new GuiHBoxLayout();
            // ToList<IEpicAction>() copies the typed list into a new list of the interface type,
            // which is what SetActionList and EpicActionContents take.
            hLayout.AddChild(
                new GuiButton("Building", () => { SetActionList(_buildingActions.ToList<IEpicAction>()); })
                    {
                        TextSize = 3f,
                        Size = new GuiSize(10, 10),
                        HorizontalAlignment = GuiHorizontalAlignment.Left,
                        MouseOverColor = GuiDefaultStyle.ButtonMouseOver,
                        MouseDownColor = GuiDefaultStyle.ButtonMouseDown
                    });
            hLayout.AddChild(
                new GuiButton("Crafting", () => { SetActionList(_craftingActions.ToList<IEpicAction>()); })
                    {
                        TextSize = 3f,
                        Size = new GuiSize(10, 10),
                        MouseOverColor = GuiDefaultStyle.ButtonMouseOver,
                        HorizontalAlignment = GuiHorizontalAlignment.Left,
                        MouseDownColor = GuiDefaultStyle.ButtonMouseDown
                    });

            hLayout.AddChild(
                new GuiButton("Harvesting", () => { SetActionList(_harvestingActions.ToList<IEpicAction>()); })
                    {
                        TextSize = 3f,
                        Size = new GuiSize(10, 10),
                        MouseOverColor = GuiDefaultStyle.ButtonMouseOver,
                        HorizontalAlignment = GuiHorizontalAlignment.Left,
                        MouseDownColor = GuiDefaultStyle.ButtonMouseDown
                    });
            vLayout.AddChild(hLayout);
            vLayout.AddSeparator(0.5f);

            // The two functions are evaluated per entry by the element. StartAction is the event
            // the element raises when the user picks an entry.
            _actionContents = new EpicActionContents
                                  {
                                      ActionColorFunc = DefineActionColor, CanBeStartedByAgentFunc = CanBeStartedByAgent
                                  };
            _actionContents.StartAction += StartAction;
            vLayout.AddChild(_actionContents);

            Layout = vLayout;
        }

        /// <summary>
        /// Replaces the displayed actions and rebuilds the list at once. Without the
        /// UpdateActionList call, the element would keep showing the previous category.
        /// </summary>
        public void SetActionList(List<IEpicAction> actions)
        {
            _actionContents.Actions = actions;
            _actionContents.UpdateActionList();
        }

        /// <summary>
        /// Dispatches on the action's type. Each branch looks the action up again by name in the
        /// matching master list, with the first match winning. If no match is found, the lookup
        /// gives null.
        /// </summary>
        private void StartAction(IEpicAction action)
        {
            switch (action.ActionType())
            {
                case ActionType.Harvesting:
                    var harvestingAction =
                        EpicTypesClasses.Self.HarvestingActions.FirstOrDefault(a => a.MachineName == action.ActionName());
                    // Harvesting actions that need a prop can't be started from this panel. They
                    // get the same message as those the character can't start.
                    if (harvestingAction == null || harvestingAction.Prop != null
                        || !harvestingAction.CanBeStartedByAgent(EpicClientController.Self.MyCharacter))
                    {
                        global::BelroTo.Sdk.Internals.Game.Message("Not enough tools or prop required!");
                    }
                    else
                    {
                        Close();
                        Harvesting.StartHarvestingClient(harvestingAction);
                    }

                    break;
                case ActionType.Building:
                    var buildingAction =
                        EpicTypesClasses.Self.BuildingActions.FirstOrDefault(a => a.MachineName == action.ActionName());
                    if (buildingAction != null && buildingAction.CanBeStartedByAgent(EpicClientController.Self.MyCharacter))
                    {
                        // Close sets the client state to Spawned, so it has to run before the
                        // state is switched to SelectingPlaceForConstruction. In the reverse
                        // order, the placement state would be overwritten.
                        Close();

                        EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.SelectingPlaceForConstruction;

                        // Collects every building action whose finished prop is not in the wall
                        // group and which the character can start now. These go to placement along
                        // with the chosen action.
                        var listForWallConstruction = EpicTypesClasses.Self.BuildingActions.Where(
                            (action1) => !action1.FinishedProp.HasGroup(GroupType.GroupWall)
                                         && action1.CanBeStartedByAgent(EpicClientController.Self.MyCharacter)).ToList();

                        BelroTo.EpicMode.EpicClientGameplay.ConstructionPlacement.Start(listForWallConstruction, buildingAction);
                    }
                    else
                    {
                        global::BelroTo.Sdk.Internals.Game.Message("Not enough tools or resources or prop required!");
                    }

                    break;
                case ActionType.Crafting:
                    var craftingAction =
                        EpicTypesClasses.Self.CraftingActions.FirstOrDefault(a => a.MachineName == action.ActionName());
                    // The crafting check asks GetCraftingProcess for a process with a fresh, empty
                    // PropGridCellObject. A null result means the character lacks what the recipe
                    // needs.
                    if (craftingAction != null
                        && craftingAction.GetCraftingProcess(EpicClientController.Self.MyCharacter, new PropGridCellObject()) == null)
                    {
                        global::BelroTo.Sdk.Internals.Game.Message("Not enough tools or resources!");
                    }
                    else
                    {
                        Close();
                        Crafting.CraftItemClient(craftingAction);
                    }

                    break;
                default:
                    // Any ActionType beyond the three handled here stops the start with an
                    // exception rather than being ignored.
                    throw new SystemException("Unknown action type!");
            }
        }

        /// <summary>
        /// Clears the gameplay's current-panel marker and returns the client to the Spawned state
        /// before hiding the control registered under Name.
        /// </summary>
        public override void Close()
        {
            EpicClientGameplay.Gameplay.CurrentPanelName = null;
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.Spawned;
            BelroTo.Game.GuiManager.HideControl(Name);
        }

        /// <summary>
        /// Colour code for list entries. Yellow means a prop is required, YellowGreen means the
        /// action can be started here, and Red means it cannot. AliceBlue is used for unknown
        /// types.
        /// </summary>
        private GuiColor DefineActionColor(IEpicAction action)
        {
            switch (action.ActionType())
            {
                case ActionType.Harvesting:
                    var harvestingAction =
                        EpicTypesClasses.Self.HarvestingActions.FirstOrDefault(a => a.MachineName == action.ActionName());
                    // A harvesting action with a Prop shows yellow whether or not the character
                    // could otherwise start it. That check comes before the agent check.
                    if (harvestingAction?.Prop != null)
                    {
                        return GuiColor.Yellow;
                    }

                    if (harvestingAction != null && harvestingAction.CanBeStartedByAgent(EpicClientController.Self.MyCharacter))
                    {
                        return GuiColor.YellowGreen;
                    }

                    return GuiColor.Red;

                case ActionType.Building:
                    var buildingAction =
                        EpicTypesClasses.Self.BuildingActions.FirstOrDefault(a => a.MachineName == action.ActionName());
                    if (buildingAction != null && buildingAction.CanBeStartedByAgent(EpicClientController.Self.MyCharacter))
                    {
                        return GuiColor.YellowGreen;
                    }

                    return GuiColor.Red;

                case ActionType.Crafting:
                    var craftingAction =
                        EpicTypesClasses.Self.CraftingActions.FirstOrDefault(a => a.MachineName == action.ActionName());
                    // The null-conditional makes a missing action and a missing crafting process
                    // both come out Red. Here the prop argument is null, not an empty cell.
                    if (craftingAction?.GetCraftingProcess(EpicClientController.Self.MyCharacter, null) == null)
                    {
                        return GuiColor.Red;
                    }

                    // A craftable recipe with a production prop is shown Yellow, because it has to
                    // be run at that prop.
                    if (craftingAction.PropForProduction == null)
                    {
                        return GuiColor.YellowGreen;
                    }

                    return GuiColor.Yellow;
                default:
                    return GuiColor.AliceBlue;
            }
        }

        /// <summary>
        /// Decides whether the element lets an entry be started. It mirrors StartAction's checks,
        /// so prop-bound harvesting returns false here just as it is refused there.
        /// </summary>
        private bool CanBeStartedByAgent(IEpicAction action)
        {
            switch (action.ActionType())
            {
                case ActionType.Harvesting:
                    var harvestingAction =
                        EpicTypesClasses.Self.HarvestingActions.FirstOrDefault(a => a.MachineName == action.ActionName());
                    return harvestingAction != null && harvestingAction.Prop == null && harvestingAction.CanBeStartedByAgent(EpicClientController.Self.MyCharacter);

                case ActionType.Building:
                    var buildingAction =
                        EpicTypesClasses.Self.BuildingActions.FirstOrDefault(a => a.MachineName == action.ActionName());
                    return buildingAction != null && buildingAction.CanBeStartedByAgent(EpicClientController.Self.MyCharacter);

                case ActionType.Crafting:
                    var craftingAction =
                        EpicTypesClasses.Self.CraftingActions.FirstOrDefault(a => a.MachineName == action.ActionName());

                    // True only when the action exists and GetCraftingProcess with a null prop
                    // returns a process. Unlike the colour, a production prop does not make this
                    // false.
                    return craftingAction?.GetCraftingProcess(EpicClientController.Self.MyCharacter, null) != null;
                default:
                    return false;
            }
        }
    }
}
