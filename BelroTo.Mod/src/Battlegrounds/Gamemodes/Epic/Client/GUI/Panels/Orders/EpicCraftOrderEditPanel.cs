/*
 * Edits a craft order through a list of crafting actions that need no production prop and a count
 * field. Update loads the order's action and count into the controls. On Save, validation requires
 * an action, and SaveInternal writes both values back into the order.
 */
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Orders;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels.Orders
{
    internal class EpicCraftOrderEditPanel : AbstractOrderEditPanel<EpicCraftAiOrder>
    {
        public const string Name = "CraftOrderEdit";

        #region Elements

        private GuiItemList<CraftingAction> _actionsList;
        private GuiInputElement<int> _countInput;

        #endregion

        protected override string PanelName => Name;

        public override void Update()
        {
            // The list is created once with the panel, so CancelSelection clears a choice left
            // from an earlier InitialFill when this order has no action.
            if (Order.Action != null)
                _actionsList.SetSelectedItem(Order.Action);
            else
                _actionsList.CancelSelection();
            _countInput.Value = Order.Count;
        }


        #region Creation

        protected override void CreateAndAddBody(GuiVBoxLayout mainLayout)
        {
            #region Actions

            mainLayout.AddChild(GuiDefaultStyle.CreateLabel("Actions:"));
            _actionsList =
                new GuiItemList<CraftingAction>(action => action.MachineName, 75.0f, 50.0f, true)
                {
                    ElementSize = new GuiSize(70.0f, 5.0f)
                };
            // The items are set only once, at creation. Only actions with no PropForProduction are
            // offered; actions that need a prop are offered by EpicProductionOrderEditPanel.
            _actionsList.SetItems(
                EpicTypesClasses.Self.CraftingActions.Where(action => action.PropForProduction == null).ToList());
            _actionsList.TextSize = 2.0f;
            mainLayout.AddChild(_actionsList);

            #endregion

            mainLayout.AddSeparator(0.5f);

            #region Count

            _countInput = new GuiInputElement<int>(LayoutDirection.Horizontal, "Count: ", "100");
            mainLayout.AddChild(_countInput);

            #endregion

            mainLayout.AddSeparator(0.5f);
            mainLayout.AddChild(GuiDefaultStyle.CreateButton("Save", Save));
        }

        #endregion

        public override void SaveInternal()
        {
            Order.Action = _actionsList.SelectedItem;
            // The count is not validated; whatever the input holds is stored.
            Order.Count = _countInput.Value;
        }

        public override bool ValidationSucces()
        {
            if (_actionsList.SelectedItem == null)
            {
                Game.Message("Action is null!");
                return false;
            }

            return true;
        }
    }
}
