/*
 * Places a HUD control over a world point. The point plus an offset is projected to normalized
 * screen coordinates, kept on screen, scaled to UI pixels, and the control is then made visible.
 * Indicator types that show a distance receive the flat distance from the local agent, or from the
 * camera when there is no agent.
 */
using BelroTo.Mod.Gui1.Controls.Hud;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    public static class ControlHelper
    {
        public static void UpdateControlPos(this Sdk.Gui.Control control, Vector3 indicatorPosition, Vector3 controlOffset, bool manually_center = false)
        {
            Vector3 CameraPos = Camera.ViewerPosition.Translation;
            Vector3 CameraDir = Camera.ViewerPosition.Forward;

            var pos = indicatorPosition + controlOffset;

            Agent myAgent = Network.MyPlayer.Agent;

            Vector3 transformed = World.View.Project(pos);
            Vector2 transformed_2d = transformed.XY;
            float distance = GeomHelper.GetDistance2D(indicatorPosition, CameraPos);
            if (myAgent != null)
            {
                distance = GeomHelper.GetDistance2D(indicatorPosition, myAgent.Position.Translation);
            }

            // In front of the camera, the fractions are held to 0..1 so an off-screen target
            // sticks to the nearest edge.
            if (GeomHelper.IsInFrontOf(indicatorPosition, CameraPos, CameraDir))
            {
                if (transformed_2d.X < 0) transformed_2d.X = 0;
                if (transformed_2d.X > 1) transformed_2d.X = 1;
                if (transformed_2d.Y < 0) transformed_2d.Y = 0;
                if (transformed_2d.Y > 1) transformed_2d.Y = 1;
            }
            else
            {
                // Behind the camera, the marker is pinned to the top edge and X is mirrored; for
                // example, 0.2 becomes 0.8.
                transformed_2d.Y = 0;
                if (transformed_2d.X < 0) transformed_2d.X = 0;
                if (transformed_2d.X > 1) transformed_2d.X = 1;
                transformed_2d.X = 1 - transformed_2d.X;
            }

            // Clamps so the control stays fully on screen: with a 1920-wide UI and a 100-wide
            // control, X = 1 gives 1920, which is clamped to 1820.
            Point point = new Point(Mathf.Clamp(transformed_2d.X * UI.Size.X, 0, UI.Size.X - control.Size.Width), Mathf.Clamp(transformed_2d.Y * UI.Size.Y, 0, UI.Size.Y - control.Size.Height));
            if (control is FlagIndicator) { (control as FlagIndicator).Distance = distance; }
            else if (control is PlayerIndicator) { (control as PlayerIndicator).Distance = distance; }
            else if (control is LocationIndicator) { (control as LocationIndicator).Distance = distance; }
            // Centering skips that clamp, so half the control can hang off an edge; for a 100-wide
            // control, X = 0 puts its left side at -50.
            if (manually_center)
            {
                var p_point = new Point(transformed_2d.X * UI.Size.X - control.Size.Width / 2f, transformed_2d.Y * UI.Size.Y - control.Size.Height / 2f);
                control.Position = p_point;
            }
            else
            {
                control.Position = point;
            }

            control.Visible = true;
        }
    }
}
