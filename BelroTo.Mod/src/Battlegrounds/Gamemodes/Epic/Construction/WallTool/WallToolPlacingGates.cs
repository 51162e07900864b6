/*
 * Previews and commits a gate inside one segment of the shared draft. Each unselected frame,
 * UpdateState casts the view ray through WallHelper.GetFocusedSegment; on a change of focus, the
 * old segment's entities are rebuilt from the draft and the new segment's entities are replaced by
 * a preview built from _currentFocusedSegment. While the focus holds, the preview is rebuilt every
 * frame so the gate follows the aim. A click selects, Escape deselects, and a second click writes
 * the preview into the draft, marks the segment as a gate segment and switches back to placing
 * corners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction.WallTool
{
    /// <summary>
    /// Replaces a focused segment's props with a gate at the aimed point plus wall fill on each
    /// side. Focusing happens each frame and selecting freezes it; a second click commits.
    /// </summary>
    class WallToolPlacingGates : AbstractWallTool
    {
        private const float GateLength = 1.5f;

        /// <summary>
        /// Key of the segment under the aim, or -1 when none is focused.
        /// </summary>
        private int _focusedSegment;
        private bool _isSelected;

        private List<Entity> _focusedEntities;
        /// <summary>
        /// Written by GetFocusedSegment on each unselected frame and read by CreateTemporaryProps
        /// to place the gate.
        /// </summary>
        private Vector3 _intersectionPoint;
        private static readonly PropType GateType = EpicTypesClasses.TypeByName<PropType>("PropPalisadeGate");
        
        /// <summary>
        /// Holds the gate draft first, then the fill toward CornerA, then the fill toward CornerB;
        /// it is left empty when the segment is too short.
        /// </summary>
        private List<PropDraft> _currentFocusedSegment = new List<PropDraft>();

        public WallToolPlacingGates(WallTool wallTool) : base(wallTool)
        {
        }

        public override void Start()
        {
            // Draft is re-read on every start, since WallTool.Start can put a new draft or a
            // WallDiff in place.
            Draft = WallTool.Draft;
            _focusedSegment = -1;
            _isSelected = false;
        }

        public override void ProcessInput()
        {
            if (InputHandler.KeyClicked(KeyCode.Action))
            {
                if (_isSelected)
                {
                    ConvertSelectedSegment();
                }
                else if (_focusedSegment != -1 && _currentFocusedSegment.Count > 0)
                {
                 SelectSegment();   
                }
            }
            if (InputHandler.KeyClicked(KeyCode.EscapeMenu))
            {
                if (_isSelected)
                {
                    DeselectSegment();
                }
            }
            
        }

        public override void UpdateState()
        {
            // While a segment is selected, the focus stays fixed so the gate does not move.
            if (_isSelected) return;
            
            int focusedSegment = WallHelper.GetFocusedSegment(Draft, out _intersectionPoint);
            // DefocusSegment runs before FocusSegment because it finds the segment to restore
            // through _focusedSegment and then resets it to -1.
            if (_focusedSegment != focusedSegment)
            {
                if (_focusedSegment != -1)
                {
                    DefocusSegment();
                }
                if (focusedSegment != -1)
                {
                    FocusSegment(focusedSegment);
                }
                _focusedSegment = focusedSegment;
            }
            else if (_focusedSegment != -1)
            {
                UpdateFocusedSegment();
            }
        }

        /// <summary>
        /// Deselecting before defocusing discards an uncommitted preview, because DefocusSegment
        /// recreates the segment's entities from the draft's props.
        /// </summary>
        public override void Cancel()
        {
            if (_isSelected)
            {
                DeselectSegment();
            }
            if (_focusedSegment != -1)
            {
                DefocusSegment();
            }
        }

        private void ConvertSelectedSegment()
        {
            // The preview entities become the segment's permanent entities, so they must not be
            // removed afterwards.
            WallTool.PropEntities[_focusedSegment] = _focusedEntities;
            // The drafts are copied because CreateTemporaryProps clears and refills
            // _currentFocusedSegment.
            Draft.RebuildSegment(_focusedSegment, new List<PropDraft>(_currentFocusedSegment));
            foreach (var entity in _focusedEntities)
            {
                Helper.SetColor(entity, 0xFFFFFFu, -1);
            }
            // Clearing _isSelected here makes the Cancel inside SwitchModePlacingCorners skip
            // DeselectSegment and run only DefocusSegment. Because PropEntities now shares its
            // list with _focusedEntities, that call empties the list and refills it from the
            // rebuilt draft props.
            _isSelected = false;
            Draft.Segments[_focusedSegment].IsGateSegment = true;
            WallTool.SwitchModePlacingCorners();
        }
        
        private void SelectSegment()
        {
            _isSelected = true;
            foreach (var entity in _focusedEntities)
            {
                Helper.SetColor(entity, GuiColor.Green.Value);
            }
        }

        private void DeselectSegment()
        {
            _isSelected = false;
            foreach (var entity in _focusedEntities)
            {
                // Focus is kept, so the next UpdateState resumes tracking the aim on this segment.
                Helper.SetColor(entity, 0xFFFFFFu);
            }
        }

        private void FocusSegment(int segment)
        {
            _focusedSegment = segment;
            // The segment's normal props are hidden while it is focused; DefocusSegment rebuilds
            // them from the draft.
            WallTool.PropEntities[segment].ForEach(SuperKludge.RemoveEntity);
            WallTool.PropEntities[segment].Clear();
            // CreateTemporaryProps reads _focusedSegment, so it must be set before this call.
            CreateTemporaryProps();
            _focusedEntities = new List<Entity>();
            foreach (var draft in _currentFocusedSegment)
            {
                _focusedEntities.Add(draft.CreateVisualEntity());
            }
        }

        private void DefocusSegment()
        {
            _focusedEntities.ForEach(SuperKludge.RemoveEntity);
            _focusedEntities.Clear();
            foreach (var draft in Draft.Segments[_focusedSegment].Props)
            {
                 WallTool.PropEntities[_focusedSegment].Add(draft.CreateVisualEntity());   
            }
            _focusedSegment = -1;
        }

        private void CreateTemporaryProps()
        {
            var cornerA = Draft.Corners[Draft.Segments[_focusedSegment].CornerA];
            var cornerB = Draft.Corners[Draft.Segments[_focusedSegment].CornerB];
            
            var direction = cornerB - cornerA;
            // dir is kept three-dimensional here, so the gate limits follow the slope between the
            // corners.
            var dir = direction.Normalize();
            
            float gateWidth = GateType.ModelById(0).PhysicsBoundingVolume.Size.X;
            // Keeps at least one wall prop plus half a gate between the gate centre and each
            // corner.
            float reservedRadiusFromCorners = WallToolPlacingCorners.TempLength + gateWidth / 2;
            
            // Example: with TempLength 5 and a gateWidth of 3, the reserved radius is 6.5, so a
            // flat segment needs at least 13 units for a gate.
            var firstGateCorner = cornerA + dir * reservedRadiusFromCorners;
            var secondGateCorner = cornerB - dir * reservedRadiusFromCorners;

            _currentFocusedSegment.Clear();

            // If the two limits have crossed, the segment is too short for a gate; the method
            // returns with an empty preview.
            if (GeomHelper.GetDistance2D(cornerA, firstGateCorner) >
                GeomHelper.GetDistance2D(cornerA, secondGateCorner))
            {
                global::BelroTo.Sdk.Internals.Game.Message("Too short segment to place a gate");
                return;
            }
            
            
            Vector3 newGateCenter;
            // An aim point too near either corner is clamped to the nearest allowed gate centre.
            if (GeomHelper.GetDistance2D(cornerA, _intersectionPoint) < reservedRadiusFromCorners)
            {
                newGateCenter = firstGateCorner;
            }
            else if (GeomHelper.GetDistance2D(cornerB, _intersectionPoint) < reservedRadiusFromCorners)
            {
                newGateCenter = secondGateCorner;
            }
            else
            {
                // Only the unclamped aim point is snapped here; every gate position is snapped
                // again when its transform is built below.
                newGateCenter = GeomHelper.ToGround(_intersectionPoint, false);
            }
            
            // These are the gate's edges, half a width on either side of its centre, and the wall
            // fill runs up to them.
            firstGateCorner = newGateCenter - dir * gateWidth / 2;
            secondGateCorner = newGateCenter + dir * gateWidth / 2;
 
            // Direction for orientation is flattened so the gate stands upright.
            dir.Z = 0;
            dir = dir.Normalize();
            Vector3 up = new Vector3(0, 0, 1);
            // restrict is the horizontal side vector, the same frame FillSegmentWithWalls uses, so
            // the gate and its walls line up.
            Vector3 restrict = up.Cross(dir);

            _currentFocusedSegment.Add(PropDraft.Create(new Transform(Quaternion.FromVectors(dir, restrict, up),
                GeomHelper.ToGround(newGateCenter, false)), GateType, 0));
            // Because FillSegmentWithWalls places its end props flush, each side's fill meets the
            // gate edge.
            _currentFocusedSegment.AddRange(WallHelper.FillSegmentWithWalls(cornerA, firstGateCorner));
            _currentFocusedSegment.AddRange(WallHelper.FillSegmentWithWalls(secondGateCorner, cornerB));
        }

        private void UpdateFocusedSegment()
        {
            // The same list object is emptied and refilled each frame, so any holder of the
            // reference sees the new entities.
            _focusedEntities.ForEach(SuperKludge.RemoveEntity);
            _focusedEntities.Clear();
            CreateTemporaryProps();
            _focusedEntities.AddRange(_currentFocusedSegment.Select(draft => draft.CreateVisualEntity()));
        }
    }
}
