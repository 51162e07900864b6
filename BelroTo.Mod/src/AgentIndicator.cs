/*
 * Draws a fixed-size rotated marker: setting Rotation invalidates the control, and both creation
 * and each update rebuild the single drawn part from the shared center material.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public class AgentIndicator : Control
    {
        public AgentIndicator()
        {
            Size = new Size(75, 75);
        }

        private float _rotation;

        public float Rotation
        {
            get { return _rotation; }
            set
            {
                if (_rotation == value)
                    return;

                _rotation = value;
                Invalidate();
            }
        }

        protected override void OnCreate()
        {
            base.OnCreate();

            Draw();
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            Draw();
        }

        private void Draw()
        {
            // Both dimensions are 75 scaled by ScaleFactor, and the part is offset by minus half
            // of each so it is centered on the control origin and rotates about it; at ScaleFactor
            // 2 it is 150 wide, placed at -75.
            float size = 75 * ScaleFactor;
            float halfSize = 75 * ScaleFactor;
            ControlContainer.ClearParts();
            ControlContainer.AddPart(_materialCenter, Sdk.Color.White, -size / 2, -halfSize / 2, size, halfSize, Rotation, 0.9f);
        }
        private static Material _materialCenter = Assets.Get<Material>(path: _materialPath + "center");
        private const string _materialPath = "/mod/ui/hud/scores/progresspointbar/";
    }
}
