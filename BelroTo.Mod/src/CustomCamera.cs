/*
 * Base for a script-driven camera: while Active, each camera callback pushes the stored transform,
 * field of view and clip distances to the world view and returns that transform; while inactive it
 * returns null. The constructor stores the instance in Self and hooks the callback, skipping both
 * on dedicated servers.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class CustomCamera
    {
        protected bool Active;
        protected Transform CameraPosition = Transform.Identity;
        protected float Fov;
        protected float Near;
        protected float Far;

        public static CustomCamera Self;

        public CustomCamera()
        {
            if (Game.IsDedicatedServer) return;
            Self = this;
            Camera.CustomCamera += CustomCameraUpdate;
        }

        protected virtual Transform? CustomCameraUpdate(Transform cameraPosition, float time)
        {
            if (!Active)
            {
                return null;
            }

            World.View.SetCamera(CameraPosition, Fov, Near, Far);
            Helper.SetDepthOfField(World.View, 0, 0, 0);

            Camera.ViewerPosition = CameraPosition;
            return CameraPosition;
        }

        public virtual void Activate()
        {
            Active = true;
        }

        public virtual void Deactivate()
        {
            Active = false;
            // Deactivating also clears the camera lock.
            Camera.LockCamera = false;
        }
    }
}
