/*
 * Runs the player's prop-placement preview for construction. Start picks a building action and
 * spawns a wireframe preview entity and a blue land marker. PropSelectionUpdate is then called
 * every frame, and it dispatches to one of two modes. In the default mode the preview follows a
 * point ahead of the player, the mouse wheel cycles actions, and a left click on a valid spot
 * freezes it. In the pre-placed mode only rotation is possible, and Enter places the construction
 * site. End removes both entities and hides the help controls, and every path that finishes
 * placement goes through it.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Collections.Generic;
using GridTransform = BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid.GridTransform;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction
{
    class EpicConstructionPlacement
    {
        private static global::BelroTo.Mod.GuiControls.GuiManager GuiManager => global::BelroTo.Mod.BelroTo.Game.GuiManager;
        public bool Finished;

        /// <summary>
        /// The preview entity of the selected blueprint. It is replaced whenever the action or the
        /// look changes, and End sets it to null.
        /// </summary>
        public Entity PropSelection;
        /// <summary>
        /// A land marker drawn around the prop's box, deleted and recreated on each update while
        /// the preview exists.
        /// </summary>
        Entity DebugMarkerSelection;
        
        enum DisplayStyle
        {
            Usual,
            Highlighted,
            Wireframe
        }

        enum SelectionMode
        {
            Default,
            PrePlaced
        }

        public Blueprint SelectedPropBlueprint;
        private Transform _propTransform;

        public Transform Position { get => _propTransform; set => _propTransform = value; }

        private DisplayStyle _currentStyle;
        private SelectionMode _currentSelectionMode;
        public BuildingAction Action;

        public List<BuildingAction> PossibleActions;
        private int _selectedActionIndex;

        /// <summary>
        /// Without a selection, possibleActions must hold at least one action. If the selection is
        /// not in the list, the index becomes -1, so one wheel step up selects index 0.
        /// </summary>
        public void Start(List<BuildingAction> possibleActions, BuildingAction selected = null)
        {
            PossibleActions = possibleActions;
            Action = selected ?? possibleActions[0];

            _selectedActionIndex = possibleActions.IndexOf(Action);

            SelectedPropBlueprint = Action.FinishedProp.Models[0].Model;

            _currentSelectionMode = SelectionMode.Default;

            GuiManager.ShowControl("propSelectionInfo", false);

            // The entity is created at the default transform, and its position then seeds
            // _propTransform.
            PropSelection = SuperKludge.CreateVisualEntityFromBlueprint(SelectedPropBlueprint, new Transform(default(Vector3)));
            _propTransform = PropSelection.Position;

            DebugMarkerSelection = MarkersHelper.CreateLandMarker(PropsHelper.GetPropBox(SelectedPropBlueprint, _propTransform), GuiColor.Blue.Value);

            // Setting the style to Usual first keeps SetDisplayStyle from returning early. It also
            // avoids the wireframe rebuild branch, so the new entity only gets the white tint and
            // the wireframe material.
            _currentStyle = DisplayStyle.Usual;
            SetDisplayStyle(DisplayStyle.Wireframe);
        }

        public void PropSelectionUpdate(float time)
        {
            // The H key cycles Usual, Wireframe and Highlighted in that order.
            if (Input.KeyClicked(KeyCode.H))
                SwitchDisplayStyle();

            switch (_currentSelectionMode)
            {
                case SelectionMode.Default:
                    ProcessDefaultMode();
                    break;
                case SelectionMode.PrePlaced:
                    ProcessPrePlacedMode(time);
                    break;
            }

            // The null check matters because the mode handlers may have called End this frame, and
            // End nulls PropSelection.
            if (PropSelection != null)
            {
                // Only the shown entity is snapped through the GridTransform. _propTransform,
                // which validation and the marker use, keeps its raw value.
                var gridTransform = new GridTransform(_propTransform, 2);
                PropSelection.Position = gridTransform.GetGlobalTransform();

                SuperKludge.RemoveEntity(DebugMarkerSelection);

                DebugMarkerSelection = MarkersHelper.CreateLandMarker(PropsHelper.GetPropBox(SelectedPropBlueprint, _propTransform), GuiColor.Blue.Value);

                GuiManager.GetControl("propSelectionInfo").Refresh();
            }
        }

        private void ProcessDefaultMode()
        {
            // The spot is 5 units along the agent's forward direction. It is turned half a turn
            // about the up axis, then aligned to the ground.
            Transform propTransform = Network.MyPlayer.Agent.Position.Translate(Network.MyPlayer.Agent.Position.Forward * 5f);
            Transform transform = propTransform.RotateUp(Mathf.Radians(180f));

            transform = TransformHelper.GetAlignedToGround(transform, true);

            _propTransform = transform;

            // Validation runs before the final ground alignment, so it checks the transform
            // produced by GetAlignedToGround.
            ValidatePropPosition();

            AlignSelectedPropToGround();
            // A positive wheel delta moves to the next action and a negative one to the previous.
            // SelectActionWithIndex wraps both ends.
            if (InputHandler.MouseDelta.Z > 0)
            {
                SelectActionWithIndex(_selectedActionIndex + 1);
            }
            else if (InputHandler.MouseDelta.Z < 0)
            {
                SelectActionWithIndex(_selectedActionIndex - 1);
            }

            // The left click only counts when the last validation passed.
            if (InputHandler.KeyClicked(KeyCode.MOUSE0) && !_placementValidationFailed)
            {
                EnterPrePlacedMode();
            }

            // A right click leaves placement entirely and hands the client back to the Spawned
            // state.
            if (InputHandler.KeyClicked(KeyCode.MOUSE1))
            {
                End();
                EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.Spawned;
            }
        }

        /// <summary>
        /// This flag is set by every ValidatePropPosition call and is read by both modes before
        /// they accept a click or Enter.
        /// </summary>
        private bool _placementValidationFailed = false;

        /// <summary>
        /// Tints the preview by the validation result. WrongRotation and WrongPosition share one
        /// tint. PropIntersects, OwnershipIntersects and Special each get their own. A result with
        /// no case throws.
        /// </summary>
        private void ValidatePropPosition()
        {
            var check = EpicPropValidation.ValidatePropPosition(SelectedPropBlueprint, _propTransform, Action.FinishedProp, EpicClientController.Self.MyPlayer);

            switch (check)
            {

                case PropValidationResult.Ok:
                    {
                        Helper.SetColor(PropSelection, uint.MaxValue);
                        break;
                    }

                case PropValidationResult.WrongRotation:
                    {
                        Helper.SetColor(PropSelection, Helper.ColorToUInt(255, 0, 0, 255));
                        break;
                    }
                case PropValidationResult.WrongPosition:
                    {
                        Helper.SetColor(PropSelection, Helper.ColorToUInt(255, 0, 0, 255));
                        break;
                    }
                case PropValidationResult.PropIntersects:
                    {
                        Helper.SetColor(PropSelection, Helper.ColorToUInt(255, 0, 255, 255));
                        break;
                    }
                case PropValidationResult.OwnershipIntersects:
                    {
                        Helper.SetColor(PropSelection, Helper.ColorToUInt(0, 0, 255, 255));
                        break;
                    }
                case PropValidationResult.Special:
                    {
                        Helper.SetColor(PropSelection, Helper.ColorToUInt(0, 255, 255, 255));
                        break;
                    }

                default:
                    throw new ArgumentOutOfRangeException();
            }

            _placementValidationFailed = check != PropValidationResult.Ok;
        }

        private void SelectActionWithIndex(int index)
        {
            // Wraps the index around both ends. With 3 actions, -1 becomes 2 and 3 becomes 0.
            if (index < 0)
            {
                index = PossibleActions.Count - 1;
            }
            else if (index >= PossibleActions.Count)
            {
                index = 0;
            }

            if (PropSelection != null)
                SuperKludge.RemoveEntity(PropSelection);

            _selectedActionIndex = index;
            Action = PossibleActions[_selectedActionIndex];
            SelectedPropBlueprint = Action.FinishedProp.ModelById(0);
            // The new preview takes the current transform, so switching actions leaves the spot
            // where it was.
            PropSelection = SuperKludge.CreateVisualEntityFromBlueprint(SelectedPropBlueprint, _propTransform);

            _currentStyle = DisplayStyle.Usual;
            SetDisplayStyle(DisplayStyle.Wireframe);
        }

        private void EnterPrePlacedMode()
        {
            SetDisplayStyle(DisplayStyle.Highlighted);
            GuiManager.ShowControl("prePlaceHelp", false);
            _currentSelectionMode = SelectionMode.PrePlaced;
        }

        private void QuitPrePlacedMode()
        {
            SetDisplayStyle(DisplayStyle.Wireframe);
            GuiManager.HideControl("prePlaceHelp");
            _currentSelectionMode = SelectionMode.Default;
        }

        /// <summary>
        /// The rotation step depends on the modifier keys. Shift gives a base of 4, Ctrl 0.5, and
        /// neither 2, and Shift wins when both are held. The base is multiplied by time and by 0.2.
        /// For example, with no modifier and a time of 0.016 the turn is 0.0064 radians per frame.
        /// </summary>
        private void CheckPreplaceMovements(float time)
        {
            Transform transform = _propTransform;

            float turnStep = ((InputHandler.KeyDown(KeyCode.SHIFT)) ? 4f : InputHandler.KeyDown(KeyCode.CTRL) ? 0.5f : 2f) * time;

            if ((InputHandler.KeyDown(KeyCode.R) || InputHandler.KeyDown(KeyCode.E)))
            {
                // E turns by a negative angle and R by a positive one. If both keys are held, E
                // decides.
                var clockwise = InputHandler.KeyDown(KeyCode.E);

                transform = transform.RotateUp((clockwise ? (-turnStep) : turnStep) * 0.2f);
            }

            _propTransform = transform;
        }

        private void AlignSelectedPropToGround()
        {
            _propTransform = TransformHelper.AlignPosToGround(_propTransform, SelectedPropBlueprint);
        }

        /// <summary>
        /// Keeps the X and Y of the translation and replaces only the height with the ground height
        /// for the blueprint.
        /// </summary>
        private void AlignZPosToGround()
        {
            _propTransform = _propTransform.ReplaceTranslation(new Vector3(_propTransform.Translation.XY,
                TransformHelper.AlignZPosToGround(_propTransform, SelectedPropBlueprint)));
        }

        private void ProcessPrePlacedMode(float time)
        {
            // In this mode the position no longer follows the player. Only the rotation changes,
            // and it is validated again every frame.
            CheckPreplaceMovements(time);

            ValidatePropPosition();

            if (!_placementValidationFailed && (InputHandler.KeyClicked(KeyCode.ENTER) ||
                InputHandler.KeyClicked(KeyCode.KP_ENTER)))
            {
                // StartPlacing must come before End, because End removes PropSelection and sets it
                // to null.
                StartPlacing();
                End();
            }

            else if (InputHandler.KeyClicked(KeyCode.MOUSE1))
            {
                // A right click here only drops back to the default mode, where the preview
                // follows the player again.
                QuitPrePlacedMode();
            }
        }

        private void SwitchDisplayStyle()
        {
            var newStyle = _currentStyle == DisplayStyle.Usual ? DisplayStyle.Wireframe :
                _currentStyle == DisplayStyle.Wireframe ? DisplayStyle.Highlighted : DisplayStyle.Usual;
            SetDisplayStyle(newStyle);
        }

        private void SetDisplayStyle(DisplayStyle style)
        {
            // Nothing happens when the style is already the current one.
            if (style == _currentStyle)
                return;

            // Leaving the wireframe style rebuilds the entity from the blueprint, which drops the
            // wireframe material, at the same transform.
            if (_currentStyle == DisplayStyle.Wireframe)
            {
                Transform transform = _propTransform;
                SuperKludge.RemoveEntity(PropSelection);
                PropSelection = SuperKludge.CreateVisualEntityFromBlueprint(SelectedPropBlueprint, transform);
                _propTransform = transform;
            }

            if (style == DisplayStyle.Usual || style == DisplayStyle.Wireframe)
            {
                Helper.SetColor(PropSelection, uint.MaxValue);
            }
            else if (style == DisplayStyle.Highlighted)
                Helper.SetColor(PropSelection, Helper.ColorToUInt(0, 255, 0, 255));

            if (style == DisplayStyle.Wireframe)
            {
                // The material is set after the white tint, so a wireframe preview ends up white
                // with the wireframe material.
                Helper.SetMaterial(PropSelection, Assets.Get<Material>("mod/helper/wireframe"));
            }

            _currentStyle = style;
        }

        private void StartPlacing()
        {
            EpicControllers.Constructing.StartPlacingSiteClient(Action, PropSelection);
        }

        /// <summary>
        /// Removal only happens while PropSelection is set, so a second call skips it and just
        /// hides both controls again.
        /// </summary>
        public void End()
        {
            if (PropSelection != null)
            {
                SuperKludge.RemoveEntity(PropSelection);
                SuperKludge.RemoveEntity(DebugMarkerSelection);
                PropSelection = null;
            }

            GuiManager.HideControl("propSelectionInfo");
            GuiManager.HideControl("prePlaceHelp");
        }
    }
}
