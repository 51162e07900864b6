/*
 * Shows recruitment controls for the troop offered by the current recruitment state, but only when
 * that troop belongs to my kingdom. The content is rebuilt from scratch on Recreate, reading the
 * recruitment and the selected units at that moment.
 */
using System.Linq;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GameEntities;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui
{
    class GuiArmyRecruitment : Panel, ITheEpicElement
    {
        EpicActions _actions => TheEpic.Self.Actions;

        public GuiArmyRecruitment()
        {
            Dock = DockStyle.Top;
            Anchor = AnchorStyle.Left;

            Recreate();
        }
        private Control CreateContent()
        {
            var panel = new TheEpicLines();

            var troop = _actions.ArmyRecruitment.GetAvailableRecruitments();
            // When no recruitment is available, the result is an empty, auto-sized panel.
            if (troop == null)
            {
                panel.AutoSize();
                return panel;
            }

            if (troop.KingdomId == TheEpic.Self.Data.MyKingdom.Id)
            {
                // Counts only selected PeasantDto entries and sums their Amount: selections of 5
                // and 3 peasants give "Recruit 8", and with none selected the label reads "Recruit
                // 0".
                var unitAmount = _actions.UnitSelection.SelectedUnits.OfType<PeasantDto>().Sum(n => n.Amount);
                // The name button opens the GuiTroopDesigner menu and, because CanDesignTroop
                // returns true, is always shown. The recruit button passes the troop as data and,
                // with hideIfDisabled false, stays visible but disabled when RecruitTroop refuses
                // it.
                panel.Children.Add(TheEpicGuiLine.GetLine2Elements(0.5f, 0.5f,
                    new TheEpicButton(troop.Name, CanDesignTroop, typeof(GuiTroopDesigner)),
                    new TheEpicButton("Recruit "+unitAmount, _actions.ArmyRecruitment.RecruitTroop, false, data: troop)
                ));
            }

            panel.AutoSize();

            return panel;
        }

        private bool CanDesignTroop(bool execute, object data)
        {
            return true;
        }

        protected override void OnKeyDown(KeyCode key)
        {
            if (key == KeyCode.Tab)
            {
                _actions.UnitSelection.Cycle();
            }
        }

        public void Recreate()
        {
            Destroy();
            Children.Clear();

            Control panel = CreateContent();

            Children.Add(panel);
            AutoSize();
        }

        public void Destroy()
        {
            foreach (var panel in Children)
                foreach (var line in panel.Children)
                    if (line is TheEpicCheckbox<Unit> ctrl)
                        ctrl.CheckedChanged -= _actions.UnitSelection.Toggle;
        }

    }
}
