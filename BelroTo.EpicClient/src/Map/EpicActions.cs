/*
 * Acts as the central input and GUI hub for the map. Constructing it registers it as
 * TheEpic.Self.Actions and subscribes to the grid's hover and click events and to entity updates.
 * It also holds the selection and lookup helpers that the other map classes reach through that
 * global. Clicks and hovers go to the active ITheEpicAction, while right clicks first handle
 * digit-key commands and closing the open menu. Any updated map entity triggers a full GUI refresh
 * that recreates epic elements and the tooltip. Init must run after construction, since it creates
 * the panel and the first action.
 */
using BelroTo.Common;
using BelroTo.Common.HexagonMap;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.EpicClient.TheEpic.GUI.Elements;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map.Actions;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map
{
    class EpicActions
    {
        #region ActionType

        public enum ActionType
        {
            Select,
            Move
        }

        /// <summary>
        /// Throws if read before Init, since _activeAction starts null.
        /// </summary>
        public ActionType CurrentAction => _activeAction.ActionType;

        #endregion

        private ITheEpicAction _activeAction;
        public ITheEpicAction ActiveAction {
            get => _activeAction;
            // Destroys the previous action before storing the new one; this needs Init to have set
            // a first action, or it throws.
            set
            {
                _activeAction.Destroy();
                _activeAction = value;
            } }
        public UnitSelection UnitSelection = new UnitSelection();
        public TileSelection TileSelection = new TileSelection();
        public ArmyRecruitment ArmyRecruitment = new ArmyRecruitment();
        public TileClaiming TileClaiming = new TileClaiming();
        public Battles Battles = new Battles();
        public Castles Castles = new Castles();

        private TheEpicGuiPanel _gui;

        /// <summary>
        /// True when any visible direct child of the main GUI or the GUI window reports MouseOver;
        /// nested children count only through their parent.
        /// </summary>
        public bool MouseOverUi
        {
            get
            {
                if (TheEpic.Self.Gui != null)
                {
                    foreach (var item in TheEpic.Self.Gui.Children)
                        if (item.Visible && item.MouseOver)
                            return true;
                }
                if (TheEpic.Self.GuiWindow != null)
                {
                    foreach (var item in TheEpic.Self.GuiWindow.Children)
                        if (item.Visible && item.MouseOver)
                            return true;
                }
                return false;
            }
        }

        public EpicActions()
        {
            // Registering here lets the helper classes' _actions properties reach this instance as
            // soon as it is constructed.
            TheEpic.Self.Actions = this;
            TheEpic.Self.Grid.HexMouseHoverAction += MouseHoverHex;
            TheEpic.Self.Grid.HexMouseClickedLeftAction += MouseClickedLeftAction;
            TheEpic.Self.Grid.HexMouseClickedRightAction += MouseClickedRightAction;

            TheEpic.Self.Data.UpdatedDtoMapEntity += Data_UpdatedDtoMapEntity;
        }

        /// <summary>
        /// Shows the pause panel only when the new tick info carries a pause event, then refreshes
        /// the GUI either way.
        /// </summary>
        public void PauseCheckDisplay(long id, EpicTickInfoDto newElement, EpicTickInfoDto originalElement)
        {
            if (newElement.PauseEvent != null)
                TheEpic.Self.EpicPausedPanel.Paused(newElement.PauseEvent.Reason, newElement.PauseEvent.PauseEnd);

            RefreshGui();
        }

        public void Init()
        {
            // The panel is kept in _gui so RefreshGui can recreate it later.
            TheEpic.Self.Gui.ChangePanel(_gui = new GuiEpicAction());
            _activeAction = new EpicActionHexSelection();
        }

        private void Data_UpdatedDtoMapEntity(long id, IMapEntity newElement, IMapEntity originalElement)
        {
            RefreshGui();
        }

        #region Map Events
        private void MouseClickedLeftAction(MapGridHex hex)
        {
            ActiveAction.MouseClickedLeftAction(hex);
        }

        private void MouseClickedRightAction(MapGridHex hex)
        {
            // Tile may be null; the digit commands still receive it.
            TileDto tile = ((EpicMapGridHex)hex).Tile;

            // Holding digit N while right-clicking sends GeneralPurposeCheat with -N (0 for digit
            // 0); only the lowest held digit counts, e.g. with 3 and 5 held it sends -3.
            if (Input.KeyDown(KeyCode.Alpha0))
                TheEpic.Self.Data.GeneralPurposeCheat(0, tile);
            else if (Input.KeyDown(KeyCode.Alpha1))
                TheEpic.Self.Data.GeneralPurposeCheat(-1, tile);
            else if (Input.KeyDown(KeyCode.Alpha2))
                TheEpic.Self.Data.GeneralPurposeCheat(-2, tile);
            else if (Input.KeyDown(KeyCode.Alpha3))
                TheEpic.Self.Data.GeneralPurposeCheat(-3, tile);
            else if (Input.KeyDown(KeyCode.Alpha4))
                TheEpic.Self.Data.GeneralPurposeCheat(-4, tile);
            else if (Input.KeyDown(KeyCode.Alpha5))
                TheEpic.Self.Data.GeneralPurposeCheat(-5, tile);
            else if (Input.KeyDown(KeyCode.Alpha6))
                TheEpic.Self.Data.GeneralPurposeCheat(-6, tile);
            else if (Input.KeyDown(KeyCode.Alpha7))
                TheEpic.Self.Data.GeneralPurposeCheat(-7, tile);
            else if (Input.KeyDown(KeyCode.Alpha8))
                TheEpic.Self.Data.GeneralPurposeCheat(-8, tile);
            else if (Input.KeyDown(KeyCode.Alpha9))
                TheEpic.Self.Data.GeneralPurposeCheat(-9, tile);


            // An open window consumes the right click: the menu closes and the active action never
            // sees the click, though any digit command has already been sent.
            if (TheEpic.Self.GuiWindow.IsActive)
            {
                TheEpic.Self.GuiWindow.ChangeMenu(null);
                return;
            }

            ActiveAction.MouseClickedRightAction(hex);

            // Logs the clicked tile's position and owning kingdom name only when that kingdom
            // entity exists.
            if(tile != null && TheEpic.Entity<KingdomDto>(tile.KingdomOwnerId) != null)
                DebugMessage.AddAsync(tile.Position + ", " + TheEpic.Entity<KingdomDto>(tile.KingdomOwnerId).Name + " (" + tile.KingdomOwnerId + ")", GuiColor.Blue);
        }

        private void MouseHoverHex(MapGridHex hex)
        {
            ActiveAction.MouseHoverHex(hex);
        }
        #endregion

        /// <summary>
        /// With no panel it refreshes both GUI trees and swaps in a new tooltip; otherwise it walks
        /// the given panel depth first.
        /// </summary>
        public void RefreshGui(Control panel = null)
        {
            if (panel == null)
            {
                if (_gui != null)
                    RefreshGui(_gui);
                if (TheEpic.Self.GuiWindow != null)
                    RefreshGui(TheEpic.Self.GuiWindow);
                // The tooltip is replaced rather than recreated, and the old one is removed from
                // NewGui first so only one stays attached.
                TheEpic.Self.NewGui.Children.Remove(TheEpic.Self.EpicTooltip);
                TheEpic.Self.EpicTooltip = new EpicTooltip();
                TheEpic.Self.NewGui.Children.Add(TheEpic.Self.EpicTooltip);
                
            }
            else
            {
                foreach (var child in panel.Children)
                {
                    RefreshGui(child);
                    // Each child is recursed into before it is recreated, so descendants rebuild
                    // before their containers.
                    if (child is ITheEpicElement element)
                        element.Recreate();
                }

                // The main panel is recreated after all its children.
                if (panel == _gui)
                {
                    _gui.Recreate();
                }
            }
        }
    }
}
