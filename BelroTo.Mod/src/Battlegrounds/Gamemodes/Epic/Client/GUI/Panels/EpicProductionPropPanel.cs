/*
 * Shows the crafting actions that can be produced at one particular prop and starts production
 * there. InitialFill has to run first: it stores the prop, keeps only actions whose
 * PropForProduction matches it, and rebuilds the list. Start then hands the chosen action and the
 * stored prop to Crafting.StartProductionClient.
 */
using System.Linq;
using BelroTo;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Elements;
using static BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers.EpicControllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels
{
    internal class EpicProductionPropPanel : GuiPanel
    {
        public new const string Name = "ProductionProp";

        /// <summary>
        /// Created once in CreateElement from the constructor. Its action list is swapped on each
        /// InitialFill.
        /// </summary>
        private EpicActionContents _actionPanel;

        /// <summary>
        /// Set by InitialFill and read by Start. It stays null if Start runs before any fill.
        /// </summary>
        private PropGridCellObject _propForProduction;

        public EpicProductionPropPanel()
        {
            CreateElement();
            BackColor = GuiDefaultStyle.TransparentPanelBackground;
        }

        /// <summary>
        /// Marks this panel as the current one. It also passes the prop's type to the element as
        /// the interacted prop.
        /// </summary>
        public void InitialFill(PropGridCellObject prop)
        {
            EpicClientGameplay.Gameplay.CurrentPanelName = Name;

            _propForProduction = prop;

            // Actions with no PropForProduction are skipped before Matches is called, so only
            // prop-bound recipes appear.
            var actions = EpicTypesClasses.Self.CraftingActions.Where(
                (action) => action.PropForProduction != null && action.PropForProduction.Matches(prop)).ToList<IEpicAction>();

            _actionPanel.Actions = actions;
            _actionPanel.InteractedProp = prop.PropType;
            _actionPanel.UpdateActionList();
        }

        private void CreateElement()
        {
            GuiVBoxLayout vLayout = new GuiVBoxLayout();
            PanelHeader panelHeader = new PanelHeader(Close, 60, 10, string.Empty);
            vLayout.AddChild(panelHeader);
            vLayout.AddSeparator(0.5f);
            _actionPanel = new EpicActionContents
                               {ActionColorFunc = DefineActionColor, CanBeStartedByAgentFunc = CanBeStartedByAgent};
            _actionPanel.StartAction += Start;
            vLayout.AddChild(_actionPanel);
            Layout = vLayout;
        }

        /// <summary>
        /// Entries that are not CraftingAction, or that the character can't start, are ignored
        /// without any message.
        /// </summary>
        private void Start(IEpicAction action)
        {
            var craftingAction = action as CraftingAction;
            if (craftingAction == null || !craftingAction.CanBeStartedByAgent(EpicClientController.Self.MyCharacter))
            {
                return;
            }

            Crafting.StartProductionClient(craftingAction, _propForProduction);
            BelroTo.Game.GuiManager.HideControl(Name);
        }

        public override void Close()
        {
            BelroTo.Game.GuiManager.HideControl(Name);
            EpicClientGameplay.Gameplay.CurrentPanelName = null;
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.Spawned;
        }

        /// <summary>
        /// Red for non-crafting entries or ones the character can't start, YellowGreen otherwise.
        /// There is no yellow state, because every entry here is already tied to this prop.
        /// </summary>
        private GuiColor DefineActionColor(IEpicAction action)
        {
            var craftingAction = action as CraftingAction;
            if (craftingAction == null)
            {
                return GuiColor.Red;
            }

            if (!craftingAction.CanBeStartedByAgent(EpicClientController.Self.MyCharacter))
            {
                return GuiColor.Red;
            }

            return GuiColor.YellowGreen;
        }

        /// <summary>
        /// Always true, so the element allows every entry to be picked. Start then does the real
        /// check.
        /// </summary>
        private bool CanBeStartedByAgent(IEpicAction action)
        {
            return true;
        }
    }
}
