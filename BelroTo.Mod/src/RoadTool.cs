/*
 * Builds a road from ground decals on one shared entity, starting at a ground-aligned, upright
 * transform. Once built, RoadTool reads arrow keys each battle frame, and every press appends a
 * RoadTile chained off the last tile. A new tile's position comes from the previous tile's
 * NextPos. Forward decals cycle through segments 0 to 3, and turns use fixed left or right decals.
 * Exit removes the per-frame handler.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class RoadTool
    {
        private readonly Transform _startPos;
        private readonly Entity _roadEntity;
        private List<RoadTile> _roadTiles = new List<RoadTile>();
        private float _scale = 1f;

        public RoadTool(Transform pos, float scale = 1f)
        {
            _roadEntity = new Entity {Scene = World.Scene};
            // The first tile, segment 0, is placed at this adjusted transform, not at the raw one
            // passed in.
            _startPos = pos.GetAlignedToGround(true).TurnPositionUpright();
            _scale = scale;
            _roadTiles.Add(new RoadTile(_roadEntity, _startPos, 0, 0));
            // Exit passes false with the same handler to undo this registration.
            BattleEvent.BattleFrameStarted(RoadToolInput, true);
        }



        private void RoadToolInput(float time)
        {
            // The keys are checked independently, so clicks in one frame append tiles in Up,
            // Right, Left order, each chaining off the one just added.
            if (InputHandler.KeyClicked(KeyCode.Up))
            {
                _roadTiles.Add(new RoadTile(_roadEntity, _roadTiles.Last(), 0));
            }

            if (InputHandler.KeyClicked(KeyCode.Right))
            {
                _roadTiles.Add(new RoadTile(_roadEntity, _roadTiles.Last(), 1));
            }

            if (InputHandler.KeyClicked(KeyCode.Left))
            {
                _roadTiles.Add(new RoadTile(_roadEntity, _roadTiles.Last(), -1));
            }
        }

        internal void Exit()
        {
            BattleEvent.BattleFrameStarted(RoadToolInput, false);
        }
    }

    internal struct RoadTile
    {
        public Transform Pos;
        public int Direction;
        public EntityDecalId Decal;
        public int Segment;
        private Entity _entity;



        public RoadTile(Entity entity, Transform pos, int dir, int seg)
        {
            _entity = entity;
            Pos = pos;
            Direction = dir;
            var decalName = "road_forward_" + seg;
            Segment = seg;
            Decal = EntityDecalId.Invalid;
            Decal = RoadDecal(decalName, pos);
        }

        public RoadTile(Entity entity, RoadTile lastTile, int dir)
        {
            _entity = entity;
            Pos = lastTile.NextPos();
            Direction = dir;
            // The segment wraps, so 3 is followed by 0, and turn tiles advance it too.
            Segment = lastTile.Segment + 1;
            if (Segment > 3) Segment = 0;
            var decalName = "road_forward_" + Segment;
            if (dir == 1) decalName = "road_turn_0_right";
            if (dir == -1) decalName = "road_turn_0_left";
            Decal = EntityDecalId.Invalid;
            Decal = RoadDecal(decalName, Pos);
        }

        private EntityDecalId RoadDecal(string decalName, Transform pos)
        {

            var decal = Assets.Get<Decal>("mod/" + decalName);
            PropsHelper.SetArrowPosition("dec", pos);
            // Only the local copy is rotated, so the tile's Pos keeps the unrotated transform that
            // NextPos uses.
            pos = pos.RotateUp(Mathf.Radians(-90f));
            return _entity.AddDecalInstance(decal, pos);

        }

        public Transform NextPos()
        {
            var pos = this.Pos;
            // A turn steps 0.33203125 forward, rotates -30° times Direction (Right is -30°, Left
            // is +30°), then steps 0.5 forward.
            if (Direction == 0)
            {
                pos = pos.TranslateForward(1);
            }
            else
            {
                Gui.Message("hit!");
                pos = pos.TranslateForward(0.33203125f);
                pos = pos.RotateUp(Mathf.Radians(-30f * Direction));
                pos = pos.TranslateForward(0.5f);
            }
            return pos;
        }
    }
}
