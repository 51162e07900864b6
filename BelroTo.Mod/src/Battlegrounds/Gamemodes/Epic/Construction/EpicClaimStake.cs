/*
 * Lets the client stake out a claim area as a convex polygon. StartClientStaking hides the
 * transaction GUI and registers ClientStakingUpdate on every battle frame. Each Enter press
 * raycasts from the camera and adds the hit point as a vertex ordered clockwise around
 * _centerPoint. A point that would make the polygon non-convex is rejected; otherwise an arrow
 * marker is placed and the area marker is redrawn. StopClientStaking detaches the handler and
 * removes the arrows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction
{
    internal class EpicClaimStake
    {
        private static global::BelroTo.Mod.GuiControls.GuiManager GuiManager => global::BelroTo.Mod.BelroTo.Game.GuiManager;
        private Polygon _polygon;
        private EpicItem _settlementBase;
        /// <summary>
        /// Arrow markers keyed by their hit position; it exists only between StartClientStaking and
        /// StopClientStaking.
        /// </summary>
        private Dictionary<Vector3, Entity> _cornerEntities;
        /// <summary>
        /// Never reassigned here, so ordering and the area marker centre stay at the origin.
        /// </summary>
        private Vector3 _centerPoint =  Vector3.Zero;
    
       
        public EpicClaimStake(EpicItem settlementBase)
        {
            _settlementBase = settlementBase;
            _polygon = new Polygon();
        }

        internal void StartClientStaking()
        {
            GuiManager.HideControl("TransactionGui");
            BattleEvent.BattleFrameStarted(ClientStakingUpdate);
            _cornerEntities = new Dictionary<Vector3, Entity>();
        }

        internal void StopClientStaking()
        {
            // The false argument detaches the handler that StartClientStaking registered;
            // StopClientStaking must follow a start, since it iterates _cornerEntities.
            BattleEvent.BattleFrameStarted(ClientStakingUpdate, false);
            foreach (var cornerEntity in _cornerEntities)
            {
                SuperKludge.RemoveEntity(cornerEntity.Value);
            }
            _cornerEntities = null;
        }

        private void ClientStakingUpdate(float time)
        {
            RaycastHit raycastHit;
            if (InputHandler.KeyClicked(KeyCode.Enter) && World.Scene.Raycast(
                Camera.ViewerPosition.Translation,
                Camera.ViewerPosition.Forward*100,
                RaycastFlags.All, PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.ObjectsAndTerrain), out raycastHit))
            {
                // The vertex is added first and tested afterwards. On failure it is removed and
                // the rest are resorted, which puts the polygon back in its last convex state.
                _polygon.AddClockwise(raycastHit.Position, _centerPoint);
                if (!_polygon.IsConvex())
                {
                    DebugMessage.Add("Area can't face inwards!");
                    _polygon.Vertices.Remove(raycastHit.Position);
                    _polygon.SortClockwise(_centerPoint);
                    return;
                }
                // Dictionary.Add throws if the same hit position is ever added twice.
                _cornerEntities.Add(raycastHit.Position, SuperKludge.CreateVisualEntityFromPropTemplate("/mod/arrow_vertical", new Transform(raycastHit.Position)));
                DisplayStakeArea();
            }
        }

        private void DisplayStakeArea()
        {
            // With fewer than three vertices there is no area to draw, but the arrows still show.
            if (_polygon.Vertices.Count < 3)
            {
                return;
            }
            _polygon.SortClockwise(_centerPoint);
            bool isConvex = _polygon.IsConvex();
            DebugMessage.Add("isConvex: " + isConvex.ToString());
            List<Vector3> vertices = _polygon.Vertices.ToList();
            // A centre lying outside the polygon is appended to the copied vertex list passed to
            // the marker; _polygon itself is not changed.
            if (!_polygon.IsPointInPolygon(_centerPoint))
            {
                vertices.Add(_centerPoint);
            }
            Helper.SetAreaMarker("clientStakeClaim", 0xaaff0000, _centerPoint, vertices.ToArray());
        }
    }
}
