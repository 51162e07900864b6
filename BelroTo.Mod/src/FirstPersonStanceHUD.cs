/*
 * A 100 by 100 control that adds itself to the game GUI at the bottom-right corner when it is
 * constructed. It invalidates itself at the start of every game frame, and each create or update
 * redraw clears the parts drawn in its container.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Gui;

namespace BelroTo.Mod
{
    public class FirstPersonStanceHUD : Control
    {
        public Material arrow_mat = Assets.Get<Material>("/mod/ui/barracks/character/sheet/level/4");

        public FirstPersonStanceHUD()
        {
            BattleEvent.GameFrameStarted(UpdateStance);

            Size = new Size(100, 100);
            SuppressedInput = true;

            BelroTo.Game.NewGui.Add(this, Alignment.BottomRight);
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            Draw();
        }

        protected override void OnCreate()
        {
            base.OnCreate();

            Draw();
        }

        private void UpdateStance(float time)
        {
            Invalidate();
        }

        private void Draw()
        {
            ControlContainer.ClearParts();
        }
    }
}
