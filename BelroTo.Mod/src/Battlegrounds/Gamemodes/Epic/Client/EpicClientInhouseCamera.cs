/*
 * Moves the client camera to the center of a prop's visual bounds, keeping the prop's orientation,
 * with a wide 90-degree view.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client
{
  internal class EpicClientInhouseCamera : CustomCamera
  {
    public EpicClientInhouseCamera()
    {
    }

    public void SetInHouseCamera(PropGridCellObject prop)
    {
      Near = 0.1f;
      Far = 100f;
      Fov = 90f;
      var center = CameraPosition.ParentPos(prop.Blueprint.VisualBoundingVolume.Center);
      CameraPosition = prop.Transform.ReplaceTranslation(center);
      // Activation comes last, so the camera starts with its clip planes, field of view and
      // position already set.
      Activate();
    }
  }
}
