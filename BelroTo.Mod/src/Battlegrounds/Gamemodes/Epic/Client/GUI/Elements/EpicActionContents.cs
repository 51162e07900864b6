/*
 * Builds the action picker: a scrollable list of action buttons on the left and, on the right, a
 * requirements panel, an output panel and a Start button stacked vertically. InitialFill puts
 * headings into all three layouts. UpdateActionList rebuilds the action list from Actions, using
 * CanBeStartedByAgentFunc to order the buttons and ActionColorFunc to colour them. Clicking a
 * button runs UpdateActionDetails, which highlights that button and lets the action fill the
 * public Requirements and Output layouts itself. Start raises StartAction with the selected
 * action, and _selectedAction and _actionButtons are the state shared between these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Elements
{
    internal class EpicActionContents : GuiHBoxLayout
    {
        /// <summary>
        /// Maps each listed action to its button so a selection can recolour it. UpdateActionList
        /// rebuilds it and UpdateActionDetails reads it, so both must use the same action objects
        /// as keys.
        /// </summary>
        private readonly Dictionary<IEpicAction, GuiControl> _actionButtons = new Dictionary<IEpicAction, GuiControl>();
        private readonly GuiGridBoxLayout               _actionsLayout;
        private readonly GuiScrollablePanel             _actionsPanel;
        private readonly GuiScrollablePanel             _outputPanel;
        private readonly GuiScrollablePanel             _requirementsPanel;
        /// <summary>
        /// The highlighted action, or null. Start sends it, and UpdateActionDetails restores its
        /// normal colour before switching.
        /// </summary>
        private          IEpicAction                    _selectedAction;
        /// <summary>
        /// Gives each action its normal button colour. It is called when the list is built and
        /// again when a button loses the highlight, so it must be set before UpdateActionList.
        /// </summary>
        public           Func<IEpicAction, GuiColor>    ActionColorFunc;
        /// <summary>
        /// Sort key for the action list. The ordering calls it for every action, so it must be set
        /// before UpdateActionList.
        /// </summary>
        public           Func<IEpicAction, bool>        CanBeStartedByAgentFunc;
        public           List<IEpicAction>              Actions                { get; set; }
        /// <summary>
        /// Public so that an action's PopulateRequirementsLayout, which is handed this control, can
        /// add its own controls here.
        /// </summary>
        public           GuiGridBoxLayout               Requirements           { get; set; }
        /// <summary>
        /// Filled the same way by the action's PopulateOutputLayout.
        /// </summary>
        public           GuiGridBoxLayout               Output                 { get; set; }
        public           PropType                       InteractedProp         { get; set; }

        public EpicActionContents()
        {
            var hLayout = new GuiHBoxLayout();
            // Min and max are both 45 by 70, so the panel keeps that size and longer lists scroll.
            _actionsPanel = new GuiScrollablePanel
                            {
                                MinSize             = new GuiSize(45f, 70f),
                                MaxSize             = new GuiSize(45f, 70f),
                                VerticalAlignment   = GuiVerticalAlignment.Top,
                                HorizontalAlignment = GuiHorizontalAlignment.Left,
                                TextVerticalAlignment = TextVerticalAlignment.Center,
                                TextHorizontalAlignment = TextHorizontalAlignment.Center,
                            };
            // The output and requirements panels share a fixed 32 by 26 size and sit one above the
            // other, beside the action list.
            _outputPanel = new GuiScrollablePanel
                           {
                               MinSize             = new GuiSize(32f, 26f),
                               MaxSize             = new GuiSize(32f, 26f),
                               VerticalAlignment   = GuiVerticalAlignment.Top,
                               HorizontalAlignment = GuiHorizontalAlignment.Left,
                               TextVerticalAlignment = TextVerticalAlignment.Center,
                               TextHorizontalAlignment = TextHorizontalAlignment.Center,

                           };
            _requirementsPanel = new GuiScrollablePanel
                                 {
                                     MinSize             = new GuiSize(32f, 26f),
                                     MaxSize             = new GuiSize(32f, 26f),
                                     VerticalAlignment   = GuiVerticalAlignment.Top,
                                     HorizontalAlignment = GuiHorizontalAlignment.Left,
                                     TextVerticalAlignment = TextVerticalAlignment.Center,
                                     TextHorizontalAlignment = TextHorizontalAlignment.Center,
                                 };
            _actionsLayout = new GuiGridBoxLayout();
            Requirements   = new GuiGridBoxLayout();
            Output         = new GuiGridBoxLayout();
            
            // One column puts every label and button on its own row.
            _actionsLayout.SetColumnsNumber(1);
            Requirements.SetColumnsNumber(1);
            Output.SetColumnsNumber(1);
            
            _actionsPanel.Layout     = _actionsLayout;
            _requirementsPanel.Layout = Requirements;
            _outputPanel.Layout       = Output;
            
            var panel = new GuiVBoxLayout();
            panel.AddChild(_actionsPanel);
            hLayout.AddChild(panel);
            hLayout.AddSeparator(0.5f);
            var vlayout = new GuiVBoxLayout();
            vlayout.AddChild(_requirementsPanel);
            vlayout.AddSeparator(0.5f);
            vlayout.AddChild(_outputPanel);
            vlayout.AddSeparator(0.5f);
            // Clicking calls Start, which does nothing until an action has been selected.
            vlayout.AddChild(new GuiButton("Start", Start)
                             {
                                 TextSize = 3f,
                                 Size = new GuiSize(8f, 5f),
                                 MouseOverColor = GuiDefaultStyle.ButtonMouseOver,
                                 MouseDownColor = GuiDefaultStyle.ButtonMouseDown
                             });
            hLayout.AddChild(vlayout);
                           
            AddChild(hLayout);
        }
        


        public event EpicActionStartHandler StartAction;
        
        public void InitialFill()
        {
            // All three layouts are emptied before the headings go in, so calling this again does
            // not duplicate them.
            _actionsLayout.Clear();
            Output.Clear();
            Requirements.Clear();

            _actionsLayout.AddChild(new GuiLabel
                                    {
                                        Size = new GuiSize(20f, 5f),
                                        TextSize = 3f,
                                        Text = "Action:",
                                        VerticalAlignment = GuiVerticalAlignment.Top,
                                        HorizontalAlignment = GuiHorizontalAlignment.Left,
                                        TextVerticalAlignment = TextVerticalAlignment.Center,
                                        TextHorizontalAlignment = TextHorizontalAlignment.Center
                                    });
            Output.AddChild(new GuiLabel
                            {
                                Size = new GuiSize(20f, 5f),
                                TextSize = 3f,
                                Text = "Output:",
                                VerticalAlignment = GuiVerticalAlignment.Top,
                                HorizontalAlignment = GuiHorizontalAlignment.Left,
                                TextVerticalAlignment = TextVerticalAlignment.Center,
                                TextHorizontalAlignment = TextHorizontalAlignment.Center
                            });
            Requirements.AddChild(new GuiLabel
                                {
                                    Size = new GuiSize(20f, 5f),
                                    TextSize = 3f,
                                    Text = "Requirements:",
                                    VerticalAlignment = GuiVerticalAlignment.Top,
                                    HorizontalAlignment = GuiHorizontalAlignment.Left,
                                    TextVerticalAlignment = TextVerticalAlignment.Center,
                                    TextHorizontalAlignment = TextHorizontalAlignment.Center
                                });
        }

        public void UpdateActionList()
        {
            // The selection is dropped together with the button map. Otherwise UpdateActionDetails
            // would look up a previous action that no longer has a button.
            _selectedAction = null;
            _actionsLayout.Clear();
            _actionButtons.Clear();
            
            // Actions must be non-null here. An empty list shows only a notice label, with no
            // buttons to select.
            if(Actions.Count == 0)
            {
                _actionsLayout.AddChild(new GuiLabel
                                        {
                                            Size = new GuiSize(20f, 5f),
                                            TextSize = 3f,
                                            Text = "No actions available:"
                                        });
                return;
            }
            _actionsLayout.AddChild(new GuiLabel
                                    {
                                        Size = new GuiSize(20f, 5f),
                                        TextSize = 3f,
                                        Text = "Action:"
                                    });
            // Sorting descending on a bool key puts actions the agent can start (true) first.
            // OrderByDescending is stable, so [A false, B true, C true] becomes [B, C, A].
            foreach(var action in Actions.OrderByDescending(CanBeStartedByAgentFunc))
            {
                // The lambda captures this local so each button selects its own action.
                var actionCopy = action;
                // The label comes from ActionName and the colour from ActionColorFunc. LightYellow
                // is both the hover colour and the selected-button colour.
                var actionButton = new GuiButton(action.ActionName(), () => UpdateActionDetails(actionCopy)) 
                                   {
                                       TextSize = 3f,
                                       Size = new GuiSize(30f, 5f),
                                       BackColor =  ActionColorFunc(action),
                                       MouseOverColor = GuiColor.LightYellow,
                                       MouseDownColor = GuiDefaultStyle.ButtonMouseDown
                                   };
                _actionsLayout.AddChild(actionButton);
                
                // If two actions compare equal as keys, both buttons are shown but the map keeps
                // only the later one.
                _actionButtons[action] = actionButton;
            }
        }
        
        public void Start()
        {
            // With no listener or no selection this is a no-op, so pressing Start before choosing
            // an action does nothing.
            if(StartAction != null && _selectedAction != null)
            {
                StartAction(_selectedAction);
            }
        }

        public void UpdateActionDetails(IEpicAction action)
        {
            // Restores the previous button's normal colour. The previous action still has a button
            // because UpdateActionList resets the selection whenever it rebuilds the map.
            if(_selectedAction != null)
            {
                _actionButtons[_selectedAction].BackColor = ActionColorFunc(_selectedAction);
            }
            // action must belong to the current list; otherwise the dictionary indexer throws
            // KeyNotFoundException.
            _actionButtons[action].BackColor = GuiColor.LightYellow;
            
            _selectedAction = action;
            // Each layout is emptied just before the action fills it, requirements first and then
            // output. Afterwards they hold only the action's own controls, not the headings from
            // InitialFill.
            Requirements.Clear();
            action.PopulateRequirementsLayout(this);
            Output.Clear();
            action.PopulateOutputLayout(this);
        }

        private GuiLabel CreateRequirementLabel(string text)
        {
            return new GuiLabel
                   {
                       Size     = new GuiSize(20f, 5f),
                       TextSize = 3f,
                       Text     = text
                   };
        }
    }
}
