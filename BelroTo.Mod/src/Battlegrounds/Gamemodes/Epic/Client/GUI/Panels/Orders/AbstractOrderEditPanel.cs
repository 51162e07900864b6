/*
 * Base for the panels that edit one AI order of a character. It builds a header and separator,
 * lets the subclass add its body, and runs the shared save flow. InitialFill stores the character
 * and order and calls the subclass Update to load the order into the controls. Save checks
 * ValidationSucces, copies the controls into the order with SaveInternal, appends the order to the
 * character's orders in create mode, and returns to the character management panel.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Orders;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels.Orders
{
    internal abstract class AbstractOrderEditPanel<TOrder> : GuiPanel where TOrder : AbstractEpicAiOrder
    {
        protected static global::BelroTo.Mod.GuiControls.GuiManager GuiManager => global::BelroTo.Mod.BelroTo.Game.GuiManager;
        protected EpicCharacter Character;
        protected bool CreateMode;
        protected TOrder Order;

        public AbstractOrderEditPanel()
        {
            // CreateAndAddBody runs from here, before any subclass constructor body, so subclasses
            // build their controls there rather than in their own constructors.
            CreateElement();
        }

        protected abstract string PanelName { get; }

        #region Creation

        private void CreateElement()
        {
            BackColor = GuiDefaultStyle.TransparentPanelBackground;

            var mainLayout = new GuiVBoxLayout();

            mainLayout.AddChild(new PanelHeader(Close, 60, 10));
            mainLayout.AddSeparator(0.5f);

            CreateAndAddBody(mainLayout);

            Layout = mainLayout;
        }

        public abstract void Update();

        #endregion

        public void InitialFill(EpicCharacter character, TOrder order, bool createMode = true)
        {
            Character = character;
            Order = order;
            // Update reads Order, so both fields are set first. CreateMode is assigned only
            // afterwards, so Update cannot rely on its new value.
            Update();

            CreateMode = createMode;
        }

        #region Saving

        public void Save()
        {
            if (!ValidationSucces())
                return;

            SaveInternal();
            
            // In edit mode the order is already in the list and is changed in place. In create
            // mode each successful save appends it.
            if (CreateMode)
                Character.AiSettings.Orders.Add(Order);
            Close();
        }

        public abstract void SaveInternal();

        public abstract bool ValidationSucces();

        #endregion

        #region Close

        public override void Close()
        {
            // Hides this panel by its PanelName, refreshes the character panel's order list, then
            // shows that panel again.
            GuiManager.HideControl(PanelName);
            GuiManager.GetControl<EpicCharacterManagementPanel>("CharacterManagement").UpdateOrders();
            GuiManager.ShowControl("CharacterManagement");
        }

        #endregion

        #region Creation

        protected abstract void CreateAndAddBody(GuiVBoxLayout mainLayout);

        #endregion
    }
}
