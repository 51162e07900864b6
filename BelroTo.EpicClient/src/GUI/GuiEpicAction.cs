/*
 * Assembles the action sidebar as a stack of headed sections, each a TheEpicPanel paired with a
 * condition over the current tile and unit selection. The sections are created once in the
 * constructor, and Recreate only re-sizes and redraws them.
 */
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GUI.Actions;
using BelroTo.Sdk.Gui;
using System.Linq;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui
{
    class GuiEpicAction : TheEpicGuiPanel
    {
        /// <summary>
        /// Static, so every instance shares it and the last constructed instance's Tile section
        /// replaces the previous one.
        /// </summary>
        public static TheEpicPanel TileInfo = null;


        public GuiEpicAction()
        {
            Dock = DockStyle.Top;
            Anchor = AnchorStyle.Left | AnchorStyle.Right;


            // The condition for this section always returns true.
            Children.Add(new TheEpicPanel(() => true,
                new TheEpicHeader("Round"), new GuiRoundInfo()
                ));



            Children.Add(TileInfo = new TheEpicPanel(() => _actions.TileSelection.HoveredHex != null,
                new TheEpicHeader("Tile"), new GuiTileInfo()
            ));

            Children.Add(new TheEpicPanel(() => _actions.UnitSelection.ShowUnits.Any(),
                new TheEpicHeader("Units"), new GuiUnitSelection(), new GuiUnitOrders()
                ));

            Children.Add(new TheEpicPanel(() => _actions.TileSelection.ContainsBattle(),
                new TheEpicHeader("Battle"), new GuiBattleInfo()
                ));

            // The Home Castle and Castle sections each get their own GuiArmyRecruitment instance.
            Children.Add(new TheEpicPanel(() => _actions.TileSelection.Contains<HomeCastleDto>(),
                new TheEpicHeader("Home Castle"), new GuiHomeCastleInfo(), new GuiArmyRecruitment()
            ));
            Children.Add(new TheEpicPanel(() => _actions.TileSelection.Contains<CastleDto>(),
                new TheEpicHeader("Castle"), new GuiCastleInfo(), new GuiArmyRecruitment()
            ));
            Children.Add(new TheEpicPanel(() => _actions.TileSelection.Contains<TileClaimInProgressDto>(),
                new TheEpicHeader("Claim"), new GuiTileClaimInfo()
            ));




            Recreate();
        }


        /// <summary>
        /// Unlike the child elements, this does not rebuild any children; it auto-sizes, re-applies
        /// docking and calls Invalidate(true).
        /// </summary>
        public override void Recreate()
        {
            AutoSize();
            OnDockChanged();

            Invalidate(true);
        }

        public override void Destroy()
        {

        }


    }
}
