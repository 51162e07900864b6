/*
 * Popup menu for giving one army an order on the global map. The caller sets the army, any clicked
 * target, the click position and the shift state. Each action builds a list holding one order and
 * posts it to the master server under the army's id, then calls `Close`. `Close` closes the global
 * map panels and refreshes the map state. Which target buttons appear is decided whenever
 * `CreateElement` runs.
 */
using BelroTo.Common;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels.GlobalMap
{
    internal class GlobalMapContextMenu : GuiPanel
    {
        public const string Name = "ContextMenuPanel";

        public GlobalMapContextMenu()
        {
            HorizontalAlignment = GuiHorizontalAlignment.Center;
            VerticalAlignment = GuiVerticalAlignment.Center;
            CreateElement();
        }

        /// <summary>
        /// The army that receives the order. Its `Id` goes into every request, so it must be set
        /// before any action button is clicked.
        /// </summary>
        public DeprecatedArmyDto DeprecatedArmy { get; set; }

        public DeprecatedArmyDto TargetDeprecatedArmy { get; set; }

        public GlobalMapSettlementDto TargetSettlement { get; set; }

        public Vector3 ClickPosition { get; set; }

        public bool ShiftPressed { get; set; }

        /// <summary>
        /// Clears the targets and the shift flag, but keeps the army and the click position.
        /// </summary>
        public void Reset()
        {
            TargetDeprecatedArmy = null;
            TargetSettlement = null;
            ShiftPressed = false;
        }

        /// <summary>
        /// Move and Close are always added. Army and settlement buttons depend on the target
        /// properties at the moment this runs. The constructor calls it while they are still null,
        /// so it must run again after targets are set for those buttons to appear.
        /// </summary>
        public void CreateElement()
        {
            BackColor = GuiDefaultStyle.TransparentPanelBackground;

            var vLayout = new GuiVBoxLayout();
            vLayout.AddSeparator(0.5f);

            var hLayout = new GuiHBoxLayout();
            hLayout.AddChild(GuiDefaultStyle.CreateButton("Move", Move, 12, 5, 1.1f));
            if (TargetDeprecatedArmy != null)
            {
                // A target army owned by the player offers a merge; any other army offers an
                // attack.
                hLayout.AddChild(GlobalMapClientGameplay.IsPlayerArmy(TargetDeprecatedArmy)
                                    ? GuiDefaultStyle.CreateButton("MergeArmy", MergeArmy, 12, 5, 1.1f)
                                    : GuiDefaultStyle.CreateButton("AttackArmy", AttackArmy, 12, 5, 1.1f));
            }
            if (TargetSettlement != null)
            {
                // A settlement owned by the player offers a garrison; any other settlement offers
                // an attack.
                hLayout.AddChild(GlobalMapClientGameplay.IsPlayerSettlement(TargetSettlement)
                                    ? GuiDefaultStyle.CreateButton("Garrison", Garrison, 12, 5, 1.1f)
                                    : GuiDefaultStyle.CreateButton("AttackSettlement", AttackSettlement, 12, 5, 1.1f));
            }
            hLayout.AddChild(GuiDefaultStyle.CreateButton("Close", Close, 12, 5, 1.1f));
            vLayout.AddChild(hLayout);
            Layout = vLayout;
        }

        public void Garrison()
        {
			var orders = new System.Collections.Generic.List<ArmyOrderDto>();
			orders.Add(new ArmyOrderDto
			{
				Type = ArmyOrderType.Garrison,
				Dto = new GarrisonArmyOrderDto
				{
					SettlementId = TargetSettlement.Id
				}
			});
			// With shift held the request goes to the AddArmyOrders endpoint, otherwise to
			// UpdateArmyOrders. The army id is appended as the `id` value; for example army 7
			// without shift posts to `api/GlobalMap/UpdateArmyOrders?id=7`.
			var uri = ShiftPressed ? "api/GlobalMap/AddArmyOrders?id=" : "api/GlobalMap/UpdateArmyOrders?id=";
			My.MasterServer.SerializeAndPost($"{uri}{DeprecatedArmy.Id}", orders);
            Close();
        }

        public void AttackArmy()
        {
			var orders = new System.Collections.Generic.List<ArmyOrderDto>();
			orders.Add(new ArmyOrderDto
			{
				Type = ArmyOrderType.Attack,
				Dto = new AttackArmyOrderDto
				{
					TargetArmyId = TargetDeprecatedArmy.Id
				}
			});
			var uri = ShiftPressed ? "api/GlobalMap/AddArmyOrders?id=" : "api/GlobalMap/UpdateArmyOrders?id=";
			My.MasterServer.SerializeAndPost($"{uri}{DeprecatedArmy.Id}", orders);
			Close();
        }

        public void MergeArmy()
        {
			var orders = new System.Collections.Generic.List<ArmyOrderDto>();
			orders.Add(new ArmyOrderDto
			{
				Type = ArmyOrderType.Merge,
				Dto = new MergeArmyOrderDto
				{
					TargetArmyId = TargetDeprecatedArmy.Id
				}
			});
			var uri = ShiftPressed ? "api/GlobalMap/AddArmyOrders?id=" : "api/GlobalMap/UpdateArmyOrders?id=";
			My.MasterServer.SerializeAndPost($"{uri}{DeprecatedArmy.Id}", orders);
			Close();
        }

        public void AttackSettlement()
        {
			var orders = new System.Collections.Generic.List<ArmyOrderDto>();
			orders.Add(new ArmyOrderDto
			{
				Type = ArmyOrderType.AttackSettlement,
				Dto = new AttackSettlementOrderDto
				{
					SettlementId = TargetSettlement.Id
				}
			});
			var uri = ShiftPressed ? "api/GlobalMap/AddArmyOrders?id=" : "api/GlobalMap/UpdateArmyOrders?id=";
			My.MasterServer.SerializeAndPost($"{uri}{DeprecatedArmy.Id}", orders);
			Close();
        }

        public void Move()
        {
			var orders = new System.Collections.Generic.List<ArmyOrderDto>();
			// The 3D click position is converted by `PointMapper` into the point type that the
			// move order carries.
			orders.Add(new ArmyOrderDto
			{
				Type = ArmyOrderType.Move,
				Dto = new MoveArmyOrderDto
				{
					Destination = PointMapper.MapToPoint(ClickPosition)
				}
			});
			var uri = ShiftPressed ? "api/GlobalMap/AddArmyOrders?id=" : "api/GlobalMap/UpdateArmyOrders?id=";
			My.MasterServer.SerializeAndPost($"{uri}{DeprecatedArmy.Id}", orders);
			Close();
        }

        /// <summary>
        /// Does not hide this panel by name; it closes all global map panels, resets the last
        /// selected entity id to 0 and refreshes the map state.
        /// </summary>
        public override void Close()
        {
            EpicClientGameplay.Gameplay.GlobalMapClientGameplay.CloseGlobalMapPanels();
            EpicClientGameplay.Gameplay.GlobalMapClientGameplay.LastSelectedEntityId = 0;
            EpicClientGameplay.Gameplay.GlobalMapClientGameplay.UpdateMapState();
        }
    }
}
