/*
 * Lets a settlement border point be dragged in the world with a transform gizmo drawn as a flag.
 * The constructor places the gizmo at the point's ground position and wires its callbacks to the
 * editor. Hovering highlights the point. Each active frame either deletes the point when Delete is
 * clicked or pushes the current transform. Finishing pushes one last update, finalizes the point
 * and returns the point's ground transform. ResetScale also turns the flag to face the camera.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Settlement
{
    internal class BorderPointTool : TransformTool
    {
        private AreaBorder.BorderPoint _borderPoint;
        private SettlementAreaEditor _editor;
        
        public BorderPointTool(AreaBorder.BorderPoint point, SettlementAreaEditor editor) : base(new Transform(GeomHelper.ToGround(point.p, true)), true, true)
        {
            _borderPoint = point;
            Scale = 3.5f;
            _editor = editor;
            OnHover = () =>
            {
                _editor.HoverPoint(_borderPoint);
                return true;
            };
            OnTransformActivate = transform => true;
            OnTransformActive = transform =>
            {
                // Pressing Delete during a drag removes the point instead of moving it that frame.
                if (Input.KeyClicked(KeyCode.Delete))
                {
                    _editor.DeletePoint(_borderPoint);
                }
                else
                {
                    _editor.UpdatePoint(_borderPoint, transform);
                }

                return null;
            };
            OnTransformFinished = transform =>
            {
                _editor.UpdatePoint(_borderPoint, transform);
                _editor.FinishPoint(_borderPoint);

                return _borderPoint.GetGroundTransform();
            };
        }

        protected override Entity CreateMovementEntity(bool disableVertical)
        {
            var result = new Entity();
            // The three empty instances fill slots 0 to 2, so the flag lands at slot 3, the index
            // ResetScale rotates.
            result.AddModelInstance(_emptyModel, Transform.Identity);
            result.AddModelInstance(_emptyModel, Transform.Identity);
            result.AddModelInstance(_emptyModel, Transform.Identity);
            result.AddModelInstance(Assets.GetCopy<Model>(Assets.Get<Model>("/mod/props/flags_hanged/flag_big_1")), Transform.Identity);
            
            result.Scene = World.Scene;
            result.EndUpdate(EntityUpdateFlags.Transform);
            return result;
        }

        protected override bool ResetScale()
        {
            if (!base.ResetScale())
            {
                return false;
            }

            var cameraPos = Camera.ViewerPosition.Translation.XY;
            var angle = GeomHelper.Get2DAngleFromX(cameraPos - _movementEntity.Position.Translation.XY);
            // Turns the flag about the vertical axis toward the camera's ground-plane direction,
            // offset by a quarter turn.
            _movementEntity.SetModelInstanceTransform(3, _movementEntity.GetModelInstanceTransform(3).RotateUp(angle - 1.5707964f));

            return true;
        }
    }
}
