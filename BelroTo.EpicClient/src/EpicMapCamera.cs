/*
 * Configures an RTS-style camera for the epic map and lets callers toggle zoom and move the near
 * plane. SetTheEpicCamera sets the base transform, radius, clip planes and field of view, then
 * computes and activates the camera. Only after that does it set the zoom limits and the minimum
 * out-of-bounds height.
 */
using BelroTo;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic
{
    internal class EpicMapCamera : RtsCamera
    {
        public EpicMapCamera() 
        {
        }

        public void SetTheEpicCamera(Transform transform, float radius)
        {
            Base = transform;
            Radius = radius;

            Near = 2f;
            Far = 820000;
            Fov = 65;

            CalculateCamera(transform);

            Activate();

            position.DistanceFromGround = 1500;
            position.zoomStep = 100;
            position.zoomExponential = 0.6f;
            position.minZoom = 4;
            position.maxZoom = 7000;

            OobMinHeight = 1300;
        }

        public void AllowZoom(bool allow)
        {
            position.allowZoom = allow;
        }

        public void SetNear(float near)
        {
            Near = near;
        }

        protected override Transform? CustomCameraUpdate(Transform camPosition, float time)
        {
            // Adds no behaviour of its own; the base result is returned unchanged.
            return base.CustomCameraUpdate(camPosition, time);
        }
    }
}
