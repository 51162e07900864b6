/*
 * Corner-placing mode: the player drops corners at the cursor, and each new corner is joined to
 * the selected one by a wall segment. Every frame, UpdateState decides whether the cursor spot is
 * free of nearby props and corners, tints the cursor green or red, and previews wall props from
 * the selected corner to the cursor. An Action click places a corner and selects it, so clicks
 * chain into a line of segments; EscapeMenu drops the selection. Hooks from the base class preview
 * or add a segment when the cursor meets or selects an existing corner.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction.WallTool
{
    class WallToolPlacingCorners : AbstractCornerBasedWallTool
    {
        /// <summary>
        /// Minimum 2D distance between a new corner and every existing one.
        /// </summary>
        public const float MinElementWidth = 15;
        
        public static readonly PropType TempWallType = EpicTypesClasses.TypeByName<PropType>("PropPalisadeLarge");

        /// <summary>
        /// Length of one wall prop: the X size of model 0's physics box less 0.02, so a 4-unit box
        /// gives 3.98.
        /// </summary>
        public static float TempLength
        {
            get { return TempWallType.ModelById(0).PhysicsBoundingVolume.Size.X - 0.02f; }
        }

        /// <summary>
        /// Preview entities and the drafts they were made from; CleanTemporarySegments empties both
        /// together.
        /// </summary>
        private List<Entity> _temporaryProps = new List<Entity>();
        private List<PropDraft> _temporaryPropDrafts = new List<PropDraft>();
        /// <summary>
        /// Computed in UpdateState and read in ProcessInput in the same frame.
        /// </summary>
        private bool _canBeSet;
        
        public WallToolPlacingCorners(WallTool wallTool) : base(wallTool)
        {
        }

        public override void UpdateState()
        {
            base.UpdateState();

            _canBeSet = CanSetCorner();

            if (_canBeSet)
            {
                Helper.SetColor(CursorMarker, GuiColor.Green.Value);
                if (SelectedCorner != -1)
                {
                    CreateTemporaryProps(Draft.Corners[SelectedCorner], CursorMarker.Position.Translation);
                }
                else
                {
                    CleanTemporarySegments();
                }
            }
            else
            {
                // When the cursor is over an existing corner, the preview made in
                // OnCursorEnterCorner is kept; otherwise a blocked spot gets no preview.
                if (CursorInCorner == -1)
                {
                    CleanTemporarySegments();
                }
                Helper.SetColor(CursorMarker, GuiColor.Red.Value);
            }
        }

        /// <summary>
        /// The spot is blocked by any prop within 100 of the cursor. With a corner selected, a prop
        /// blocks if the line from the cursor to that corner crosses its box; with none selected,
        /// it blocks if the cursor lies inside its box. The spot is also blocked if any corner is
        /// closer than MinElementWidth, so a corner 10 away blocks and one 15 away does not.
        /// </summary>
        private bool CanSetCorner()
        {
            var props =
                EpicHelper.GetPropsAroundPosition(CursorMarker.Position.Translation, new PropGridType[] { },
                    new PropGridType[] { }, 100f).Any((o) =>
                    {
                        var box = PropsHelper.GetPropBox(o.Blueprint, o.Transform);
                        if (SelectedCorner != -1)
                        {
                            return GeomHelper.LineIntersectsPolygon(CursorMarker.Position.Translation,
                                Draft.Corners[SelectedCorner], box);
                        }
                        return GeomHelper.PointInPolygon(CursorMarker.Position.Translation, box);
                    });

            var corners = Draft.Corners.Any((pair) => GeomHelper.GetDistance2D(CursorMarker.Position.Translation, pair.Value) < MinElementWidth);
            return !props && !corners;
        }

        public override void ProcessInput()
        {
            base.ProcessInput();
            if (InputHandler.KeyClicked(KeyCode.Action))
            {
                if (_canBeSet)
                {
                    SetCorner();
                }
            }
            else if (InputHandler.KeyClicked(KeyCode.EscapeMenu))
            {
                DiscardSelection();
            }
        }

        /// <summary>
        /// Clears first so the previous preview's entities are removed before a new set replaces
        /// them.
        /// </summary>
        private void CreateTemporaryProps(Vector3 cornerA, Vector3 cornerB)
        {
            CleanTemporarySegments();
            _temporaryPropDrafts.AddRange(WallHelper.FillSegmentWithWalls(cornerA, cornerB));
            _temporaryProps = WallHelper.Visualize(_temporaryPropDrafts);
        }
        
        private void CleanTemporarySegments()
        {
            _temporaryPropDrafts.Clear();
            foreach (var prop in _temporaryProps)
            {
                SuperKludge.RemoveEntity(prop);
            }
            _temporaryProps.Clear();
        }

        /// <summary>
        /// The new corner gets a blue marker with DistanceToSelectCorner as its radius, and the
        /// previously selected corner turns yellow and is joined to it. The new corner then becomes
        /// selected, so the next click continues from here.
        /// </summary>
        private void SetCorner()
        {
            var cornerIndex = Draft.AddCorner(CursorMarker.Position.Translation);
            WallTool.CornerMarkers.Add(cornerIndex, MarkersHelper.CreateCircleLandMarker(CursorMarker.Position.Translation, WallTool.DistanceToSelectCorner, GuiColor.Blue.Value, 15));
            if (SelectedCorner != -1)
            {
                Helper.SetColor(WallTool.CornerMarkers[SelectedCorner], GuiColor.Yellow.Value);
                AddSegment(SelectedCorner, cornerIndex);
            }
            SelectedCorner = cornerIndex;
        }

        private void AddSegment(int cornerIndexA, int cornerIndexB)
        {
            CreateTemporaryProps(Draft.Corners[cornerIndexA], Draft.Corners[cornerIndexB]);
            // The draft gets a copy because CleanTemporarySegments clears the shared list right
            // after.
            Draft.AddSegment(cornerIndexA, cornerIndexB, new List<PropDraft>(_temporaryPropDrafts));
            // A second, lasting set of entities is made for the segment and appended to
            // PropEntities, so its index follows the order segments are added.
            WallTool.PropEntities.Add(WallHelper.Visualize(_temporaryPropDrafts));
            CleanTemporarySegments();
        }

        /// <summary>
        /// Does nothing when no corner is selected.
        /// </summary>
        private void DiscardSelection()
        {
            if (SelectedCorner != -1)
            {
                if (_temporaryPropDrafts.Count > 0)
                {
                    CleanTemporarySegments();
                }
                Helper.SetColor(WallTool.CornerMarkers[SelectedCorner], GuiColor.Yellow.Value);
                SelectedCorner = -1;
            }
        }

        /// <summary>
        /// Snaps the preview to the corner under the cursor, unless it is the selected corner
        /// itself.
        /// </summary>
        protected override void OnCursorEnterCorner(int corner)
        {
            if (SelectedCorner != -1 && SelectedCorner != corner)
            {
                CreateTemporaryProps(Draft.Corners[SelectedCorner], Draft.Corners[corner]);
            }
        }

        protected override void OnCursorLeaveCorner()
        {
            CleanTemporarySegments();
        }

        /// <summary>
        /// Clicking an existing corner joins it to the selected one, unless that segment already
        /// exists.
        /// </summary>
        protected override void OnCornerSelected(int corner)
        {
            if (SelectedCorner != -1 && !Draft.SegmentExists(SelectedCorner, corner))
            {
                AddSegment(SelectedCorner, corner);
            }
        }
    }
}
