/*
 * Lets the user pick which kind of AI order to create for a character. InitialFill stores the
 * character, and Ok creates a new order of the selected type, passes it with the character to the
 * matching edit panel's InitialFill, shows that panel and hides this one. Cancel hides this panel
 * and returns to CharacterManagement.
 */
using System;
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Orders;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels.Orders
{
    internal class EpicSelectingOrderTypePanel : GuiPanel
    {
        /// <summary>
        /// Resolves the game's GUI manager on each access, since this panel does not derive from
        /// the faction or order base panels.
        /// </summary>
        private static global::BelroTo.Mod.GuiControls.GuiManager GuiManager => global::BelroTo.Mod.BelroTo.Game.GuiManager;
        #region ELEMENTS

        public const string Name = "SelectingOrderType";

        #endregion

        #region FIELDS

        /// <summary>
        /// Set by InitialFill. If InitialFill was not called, it stays null and is passed on as
        /// null to the edit panel.
        /// </summary>
        private EpicCharacter _character;
        private GuiItemList<EpicAiOrderType> _list;

        #endregion

        public EpicSelectingOrderTypePanel()
        {
            CreateElement();
        }

        public void InitialFill(EpicCharacter character)
        {
            _character = character;
        }

        private void CreateElement()
        {
            BackColor = GuiDefaultStyle.TransparentPanelBackground;
            GuiVBoxLayout mainLayout = new GuiVBoxLayout();
            mainLayout.AddChild(new GuiLabel {Text = "Select order type", Size = new GuiSize(15, 5), TextSize = 1.5f});
            _list = new GuiItemList<EpicAiOrderType>(true, 20, 50) {ElementSize = new GuiSize(20, 4)};
            // Lists every EpicAiOrderType value. Distinct drops repeats that Enum.GetValues
            // returns when two names share one value.
            _list.SetItems(Enum.GetValues(typeof(EpicAiOrderType)).OfType<EpicAiOrderType>().Distinct().ToList());
            mainLayout.AddChild(_list);
            mainLayout.AddSeparator(0.5f);
            GuiHBoxLayout exitLayout = new GuiHBoxLayout();
            exitLayout.AddChild(GuiDefaultStyle.CreateButton("Ok", Ok, 12, 5, 1.1f));
            exitLayout.AddChild(GuiDefaultStyle.CreateButton("Cancel", Cancel, 12, 5, 1.1f));
            mainLayout.AddChild(exitLayout);
            Layout = mainLayout;
        }

        #region BUTTON_METHODS

        private void Ok()
        {
            // Without a selection, Ok does nothing and the panel stays open.
            if (_list.IsSelected)
            {
                // Each case builds a new order and opens its panel. Some panels are looked up by
                // their Name constant and others by string literals, and those literals must match
                // the names the panels are registered under.
                switch (_list.SelectedItem)
                {
                    case EpicAiOrderType.MOVE_TO_POINT:
                        // This order type is built through its factory method, while the others
                        // use a plain constructor.
                        EpicMoveToPointAiOrder moveToPointOrder = EpicMoveToPointAiOrder.Create();
                        GuiManager.GetControl<EpicMoveToPointOrderEditPanel>(EpicMoveToPointOrderEditPanel.Name)
                            .InitialFill(_character, moveToPointOrder);
                        GuiManager.ShowControl(EpicMoveToPointOrderEditPanel.Name);
                        break;
                    case EpicAiOrderType.CRAFT:
                        EpicCraftAiOrder craftOrder = new EpicCraftAiOrder();
                        GuiManager.GetControl<EpicCraftOrderEditPanel>("CraftOrderEdit")
                            .InitialFill(_character, craftOrder);
                        GuiManager.ShowControl("CraftOrderEdit");
                        break;
                    case EpicAiOrderType.HARVEST:
                        EpicHarvestingAiOrder harvestAiOrder = new EpicHarvestingAiOrder();
                        GuiManager.GetControl<EpicHarvestingOrderEditPanel>(EpicHarvestingOrderEditPanel.Name)
                            .InitialFill(_character, harvestAiOrder);
                        GuiManager.ShowControl(EpicHarvestingOrderEditPanel.Name);
                        break;
                    case EpicAiOrderType.PRODUCTION:
                        EpicProductionAiOrder productionAiOrder = new EpicProductionAiOrder();
                        GuiManager.GetControl<EpicProductionOrderEditPanel>("ProductionOrderEdit")
                            .InitialFill(_character, productionAiOrder);
                        GuiManager.ShowControl("ProductionOrderEdit");
                        break;
                    case EpicAiOrderType.CONTAINER_INTERACTION:
                        EpicContainerInteractionAiOrder containerInteractionAiOrder =
                            new EpicContainerInteractionAiOrder();
                        GuiManager.GetControl<EpicContainerInteractionOrderEditPanel>("ContainerInteractionOrderEdit")
                            .InitialFill(_character, containerInteractionAiOrder);
                        GuiManager.ShowControl("ContainerInteractionOrderEdit");
                        break;
                    case EpicAiOrderType.CONSTRUCTION_SITE_UPDATE:
                        EpicConstructionSiteUpdateAiOrder constructionSiteUpdateAiOrder =
                            new EpicConstructionSiteUpdateAiOrder();
                        GuiManager.GetControl<EpicConstructionSiteUpdateOrderEditPanel>("ConstructionSiteUpdateOrderEdit")
                            .InitialFill(_character, constructionSiteUpdateAiOrder);
                        GuiManager.ShowControl("ConstructionSiteUpdateOrderEdit");
                        break;
                    case EpicAiOrderType.SETTLEMENT_UPDATE:
                        EpicSettlementUpdateAiOrder settlementUpdateOrder = new EpicSettlementUpdateAiOrder();
                        GuiManager.GetControl<EpicSettlementUpdateOrderEditPanel>("SettlementUpdateOrderEdit")
                            .InitialFill(_character, settlementUpdateOrder);
                        GuiManager.ShowControl("SettlementUpdateOrderEdit");
                        break;
                    // An enum value with no case here makes Ok throw, so every new EpicAiOrderType
                    // member needs its own case.
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Runs after the edit panel is shown and only hides this panel.
                Close();
            }
        }

        private void Cancel()
        {
            Close();
            GuiManager.ShowControl("CharacterManagement");
        }

        #endregion

        #region ABSTRACTGUIPANEL_METHODS

        /// <summary>
        /// Closing only hides the control registered under Name; no other panel is shown from here.
        /// </summary>
        public override void Close()
        {
            GuiManager.HideControl(Name);
        }

        #endregion
    }
}
